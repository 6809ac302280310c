/*
 * Creates note objects and moves them in time with the song. Each note's y follows its frame index
 * minus RhythmTool's current frame, scaled by the level speed. A note stays in Obstacles while it
 * is within the look-ahead window. Once outside, it moves to toDestroy, which keeps scrolling it,
 * runs tutorial pauses as it nears the hit zone, and destroys it below the screen. A note
 * destroyed untaken lowers the health bar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelGenerator : MonoBehaviour {
    public GameObject TouchableNotePrefab;
    public GameObject LongTouchPrefab;

    /// <summary>
    /// Base y offset added to every note's position, so a note on the current frame sits at this
    /// height.
    /// </summary>
    public float deltaPosition = 1;

    public List<SyncObject> Obstacles;
    public List<SyncObject> toDestroy;
    public List<SyncObject> toCheck;

    private InputManager controller;

    public GameObject[] waveEffectsFX;

    private Dictionary<float,int> posToIndex;

    public GameObject TutorialCoverScreen;
    public GameObject SingleNoteTutorialText;
    public GameObject LongNoteTutorialText;
    public GameObject BatteryTutorialText;

    void Start() {
        controller = GetComponent<InputManager>();
        // Maps each column x to a wave effect slot. CreateLongPressNote looks x up here, so a long
        // note must be created at one of these four x values.
        posToIndex = new Dictionary<float, int>();
        posToIndex.Add(1.25f, 0);
        posToIndex.Add(3.75f, 1);
        posToIndex.Add(9.25f, 2);
        posToIndex.Add(11.75f, 3);
    }

    public SyncObject CreateTouchableNote(int index, float xPosition, int ad = 1) {
        var NewObstacle = Instantiate(TouchableNotePrefab);
        NewObstacle.transform.position = new Vector3(xPosition, 0, 0);
        
        if (ad > 1) {
            // With ad above 1 the prefab's first child is hidden.
            NewObstacle.transform.GetChild(0).gameObject.SetActive(false);
        }
        
        SyncObject syncObject = NewObstacle.GetComponent<SyncObject>();
        syncObject.Init(index);
        EventManager.TriggerEvent(Events.NOTE_CREATED, null);

        return syncObject;
    }

    public SyncObject CreateLongPressNote(int index, float xPosition, float scaleX, int numberOfNotes) {
        var NewObstacle = Instantiate(LongTouchPrefab);
        NewObstacle.transform.position = new Vector3(xPosition, 0, 0);
        // The sprite's height is set to scaleX, so a long note's length runs along y.
        NewObstacle.GetComponent<SpriteRenderer>().size = new Vector2(1, scaleX);

        SyncObject syncObject = NewObstacle.GetComponent<SyncObject>();
        LongNote longNote = NewObstacle.GetComponent<LongNote>();
        
        longNote.numberOfNotes = numberOfNotes;
        longNote.waveEffect = waveEffectsFX[posToIndex[xPosition]];
        
        syncObject.Init(index);
        EventManager.TriggerEvent(Events.NOTE_CREATED, null);
        
        return syncObject;
    }

    public void UpdateObstacles() {
        List<SyncObject> toRemove = new List<SyncObject> { };

        foreach (SyncObject n in Obstacles) {
            // A note leaves the window once its frame is behind the current frame or more than the
            // event provider's offset ahead. It is then handed to toDestroy for scrolling and
            // cleanup.
            if (n.index < controller.rhythmTool.currentFrame || n.index > controller.rhythmTool.currentFrame + controller.eventProvider.offset) {
                toRemove.Add(n);
                toDestroy.Add(n);
                continue;
            }
        }

        foreach (SyncObject n in toRemove) {
            Obstacles.Remove(n);
        }

        foreach (SyncObject n in Obstacles) {
            Vector3 newPosition = (n.transform.position);
            // y = deltaPosition + (index − currentFrame) × levelSpeed. With deltaPosition 1, index
            // 110, current frame 100 and speed 0.5, y is 6.
            newPosition.y = deltaPosition + (n.index - controller.rhythmTool.currentFrame) * GameMode.levelSpeed;
            n.transform.position = newPosition;
        }
    }

    public void RemoveObstacles() {
        List<SyncObject> toRemove = new List<SyncObject>();
        foreach (SyncObject n in toDestroy) {
            Vector3 newPosition = (n.transform.position);
            newPosition.y = deltaPosition + (n.index - controller.rhythmTool.currentFrame) * GameMode.levelSpeed;

            // Near the hit zone during a tutorial, a note is drawn on top with its hint shown.
            // Below y 2 for single notes, or y 0.2 for long notes, time and playback pause until
            // the player touches it.
            if (Store.instance.state.singleNoteTutorial && newPosition.y < 10 && n.GetComponent<TouchableNote>() != null) {
                SingleNoteTutorialText.SetActive(true);

                n.GetComponent<SpriteRenderer>().sortingOrder= 97;

                if (newPosition.y < 2) {
                    Time.timeScale = 0;
                    InputManager.instance.rhythmTool.Pause(); 
                }
            }

            if (Store.instance.state.longNoteTutorial && newPosition.y < 10 && n.GetComponent<LongNote>() != null) {
                LongNoteTutorialText.SetActive(true);
                
                n.GetComponent<SpriteRenderer>().sortingOrder = 97;

                if (newPosition.y < 0.2f) {
                    Time.timeScale = 0;
                    InputManager.instance.rhythmTool.Pause();
                }
            }

            n.transform.position = newPosition;

            // Destroyed once fully below the screen: y under minus its sprite height minus 1.
            if (n.transform.position.y < (-1 * (n.GetComponent<SpriteRenderer>().size.y + 1))) {
                Destroy(n.gameObject);
                if (GameMode.current == GameMode.STORY && !n.noteTaken) {
                    // Story drain grows with the song number. Song 3 costs 0.1 per missed note,
                    // and song 1 costs nothing.
                    HealthBar.instance.barDisplay -= (GameMode.CurrentSongInStory - 1) * 0.05f;
                }
                if (GameMode.current == GameMode.CLOUD && !n.noteTaken) {
                    HealthBar.instance.barDisplay -= 0.1f;
                }
                toRemove.Add(n);
            }

        }
        foreach (SyncObject n in toRemove) {
            toDestroy.Remove(n);

        }
    }

    void Update() {

    }
}
