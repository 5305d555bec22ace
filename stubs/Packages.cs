// Stand-in for the Unity packages uGUI (UnityEngine.UI), TextMeshPro (TMPro), URP decals
// (UnityEngine.Rendering.Universal) and the Input System (UnityEngine.InputSystem, used by no call).
// Nothing is drawn: each component holds its state so that the host can print it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);

            public void Invoke()
            {
                foreach (Action call in listeners) call();
            }
        }
    }

    public class Slider : Behaviour
    {
        public float value;
        public float maxValue = 1;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : Behaviour
    {
        public Vector3 size;
    }
}

namespace UnityEngine.InputSystem
{
    // no member of the package is called: this only makes its namespace known
    internal class InputSystemPackage { }
}
