using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Scratch {
    readonly ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
    [Fact] public void Play() {
        var sw = new System.IO.StringWriter(); Console.SetOut(sw);
        Application.persistentDataPath = System.IO.Directory.CreateDirectory("/tmp/scratch" + Guid.NewGuid()).FullName;
        Program.Start();
        foreach (var c in new[]{"click Title","wait 1","click Story","wait 1","click TapToPlay","wait 3"}) o.WriteLine(Program.Execute(c));
        var im = InputManager.instance;
        o.WriteLine($"loaded {im.SongLoaded} playing {im.rhythmTool.isPlaying} frame {im.rhythmTool.currentFrame} last {im.rhythmTool.lastFrame} obst {im.lg.Obstacles.Count} todestroy {im.lg.toDestroy.Count} ts {Time.timeScale}");
        o.WriteLine(Program.Screen());
        o.WriteLine(sw.ToString());
    }
}
