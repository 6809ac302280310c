// Plain stand-ins of outside code the scripts import: Facebook's sharing (no social network here:
// it logs what would be shared), the RainMaker 2D rain renderer (nothing is drawn), and the
// SimpleJSON, Score and Roundsystem namespaces, which RecordView imports and uses nothing of
// (each holds one empty internal type, so that the namespace exists for the import).
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null, Action<object> callback = null) =>
            Debug.Log("Share: " + contentURL + " " + contentTitle + " " + contentDescription);
    }
}

namespace DigitalRuby.RainMaker
{
    public class RainScript2D : MonoBehaviour
    {
        public Camera Camera;
    }
}

namespace SimpleJSON { class Empty { } }
namespace Score { class Empty { } }
namespace Roundsystem { class Empty { } }
