using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
public class TmpCheck
{
    [Fact]
    public void Load()
    {
        EngineLoop.Reset();
        var w = new StringWriter();
        EngineLoop.LogWriter = w;
        var go = Resources.Load<GameObject>("Scenes/CreateScene");
        var sc = go.transform.Find("SelectCharacter").GetComponent<CharacterCreation.SelectCharacter>();
        var f = typeof(CharacterCreation.SelectCharacter).GetField("_statViews", BindingFlags.NonPublic | BindingFlags.Instance);
        var arr = (System.Array)f.GetValue(sc);
        w.WriteLine("len " + arr.Length);
        var e = arr.GetValue(2);
        foreach (var ff in e.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)) w.WriteLine(ff.Name + "=" + ff.GetValue(e));
        EngineLoop.LogWriter = System.Console.Out;
        File.WriteAllText("/tmp/chk/out.txt", w.ToString());
    }
}
