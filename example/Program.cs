// The host's part of the engine: registers the scenes, loads the title (or the scene named by the
// first argument), and takes one command a line from standard input (see the README), running
// frames of 1/60 s between them.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        // When GAME_DATA_PATH is set, the folder is created if it does not exist (an existing one
        // is kept). Its full path then becomes persistentDataPath before any scene loads.
        if (!string.IsNullOrEmpty(dataPath)) Application.persistentDataPath = System.IO.Directory.CreateDirectory(dataPath).FullName;
        // The first argument, if given, names the scene to start in. A name with a space, such as
        // Walkman Menu, must arrive as one argument. With no argument the title is loaded.
        Start(args.FirstOrDefault() ?? "Title");
        Console.WriteLine("Commands: screen, click NAME [N], send NAME METHOD [ARG], touch X Y, move X Y, release, wait SECONDS, quit");
        string line;
        // Input ends at end of stream or at a line that trims to quit. Execute's messages carry
        // their own newline, so Write adds none.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Execute(line));
    }

    /// <summary>Registers the scenes and loads the one given.</summary>
    public static void Start(string scene = "Title")
    {
        // Registration comes before the load because scenes are found by the names given there.
        // One frame then runs before the first command is read.
        Scenes.Register();
        SceneManager.LoadSceneAsync(scene);
        Engine.Frame();
    }

    public static void Wait(float seconds)
    {
        // The frame count is seconds × 60, rounded. So wait 0.5 runs 30 frames, wait 0.01 rounds
        // 0.6 up to 1 frame, and zero or a negative time runs none.
        for (int i = 0; i < Math.Round(seconds * 60); i++) Engine.Frame();
    }

    /// <summary>Runs one command; returns what it prints.</summary>
    public static string Execute(string line)
    {
        // Runs of spaces count as one, so "click  Play" names Play. rest is the words after the
        // command, joined again with single spaces.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string rest = string.Join(" ", words.Skip(1));
        // Numbers are read with the invariant culture, so 0.5 means a half whatever the host's
        // locale. A missing or non-numeric argument throws out of Execute.
        float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "screen": return Screen();
            // wait runs its own frames and returns early, skipping the frame that the other
            // commands end with.
            case "wait": Wait(F(1)); return "";
            case "touch": Input.Press(new Vector2(F(1), F(2))); break;
            case "move": Input.Move(new Vector2(F(1), F(2))); break;
            case "release": Input.Release(); break;
            case "click":
                int n = 1;
                // A last word that parses as an integer is taken as N only when a name comes
                // before it. So "click Level 2" picks the second active Level, while "click 2"
                // looks for an object named 2. "click Tag hip hop" fails the parse, so it keeps
                // the whole name with n reset to 1, since a failed TryParse leaves n at 0.
                if (words.Length > 2 && int.TryParse(words[^1], out n)) rest = string.Join(" ", words.Skip(1).SkipLast(1));
                else n = 1;
                // Matches are taken in Active's order. An N of 0 or less makes Skip drop nothing,
                // so the first match is used.
                GameObject target = Active().Where(g => g.name == rest).Skip(n - 1).FirstOrDefault();
                if (target == null) return "No active object called " + rest + "\n";
                try
                {
                    // A Button's onClick is tried first, then a pointer-down handler, then an
                    // OnMouseDown message. An exception from any of them is logged, and the
                    // closing frame still runs.
                    if (target.GetComponent<Button>() is Button b) b.onClick.Invoke();
                    else if (target.GetComponent<IPointerDownHandler>() is IPointerDownHandler h) h.OnPointerDown(new PointerEventData());
                    else target.SendMessage("OnMouseDown");
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                break;
            case "send":
                GameObject receiver = Active().FirstOrDefault(g => g.name == words.ElementAtOrDefault(1));
                // With fewer than two words the name is null, and with fewer than three words the
                // usage text is returned.
                if (receiver == null || words.Length < 3) return "Usage: send NAME METHOD [ARG] (NAME active)\n";
                // Every word after METHOD is passed as one string, so "send Search setTag hip hop"
                // passes "hip hop". With no extra words, null is passed.
                receiver.SendMessage(words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
                break;
            default: return "Unknown command: " + words[0] + "\n";
        }
        // One frame runs after each input, click or send, so its effects show in the next screen.
        Engine.Frame();
        return "";
    }

    /// <summary>
    /// Objects with any hideFlags are left out, here and in Screen. This includes the tween runner,
    /// which is created with HideInHierarchy.
    /// </summary>
    static GameObject[] Active() => UnityEngine.Object.FindObjectsOfType<Transform>()
        .Select(t => t.gameObject).Where(g => g.hideFlags == HideFlags.None).ToArray();

    static readonly (string name, Color color)[] ColourNames =
        { ("white", Color.white), ("black", Color.black), ("grey", Color.grey), ("red", Color.red), ("yellow", Color.yellow) };

    /// <summary>
    /// When no entry equals the colour exactly, FirstOrDefault gives a default tuple whose name is
    /// null, so the colour's own text is used. Color.red prints as red, but a red with alpha 0.5
    /// prints as numbers.
    /// </summary>
    static string ColourName(Color c) => ColourNames.FirstOrDefault(n => n.color.Equals(c)).name ?? c.ToString();

    /// <summary>The active scene and every active object in hierarchy order, with its text, box, scale and
    /// colour; then the lines drawn in the last frame, counted by colour.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder("Scene: " + SceneManager.GetActiveScene().name + "\n");
        void Show(GameObject g, int depth)
        {
            // An inactive or flagged object is skipped together with its whole subtree.
            if (!g.activeInHierarchy || g.hideFlags != HideFlags.None) return;
            sb.Append(new string(' ', depth * 2)).Append(g.name);
            // Newlines are escaped so each object stays on one output line.
            if (g.GetComponent<Text>() is Text text) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            // The box is the collider's world bounds, with x printed as is and y rounded to two
            // decimals at most. The title's 13 × 20 box centred at (6.5, 0) shows as x 0..13 y
            // -10..10.
            if (g.GetComponent<Collider2D>() is Collider2D c) sb.Append(" box x ").Append(c.bounds.min.x).Append("..").Append(c.bounds.max.x)
                .Append(" y ").Append(c.bounds.min.y.ToString("0.##")).Append("..").Append(c.bounds.max.y.ToString("0.##"));
            if (!g.transform.localScale.Equals(Vector3.one)) sb.Append(" scale ").Append(g.transform.localScale);
            // A sprite's colour comes first. Otherwise a mesh's _TintColor is used unless it
            // equals default(Color). Anything else counts as white, which is not printed.
            Color colour = g.GetComponent<SpriteRenderer>() is SpriteRenderer sprite ? sprite.color
                : g.GetComponent<MeshRenderer>() is MeshRenderer mesh && mesh.material.GetColor("_TintColor") is Color tint && !tint.Equals(default(Color)) ? tint : Color.white;
            if (!colour.Equals(Color.white)) sb.Append(" colour ").Append(ColourName(colour));
            sb.Append('\n');
            // Children are listed under their parent in transform order, indented two more spaces
            // per level.
            foreach (Transform child in g.transform) Show(child.gameObject, depth + 1);
        }
        foreach (GameObject root in Active().Where(g => g.transform.parent == null)) Show(root, 0);
        // Lines are grouped by colour name, most frequent first, as in "Lines: 99 white, 3 red".
        if (Debug.lines.Count > 0)
            sb.Append("Lines: ").Append(string.Join(", ", Debug.lines.GroupBy(l => ColourName(l.color)).OrderByDescending(l => l.Count())
                .Select(l => l.Count() + " " + l.Key))).Append('\n');
        return sb.ToString();
    }
}
