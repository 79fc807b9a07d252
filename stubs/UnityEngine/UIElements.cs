// Stand-in for the Unity engine (not the engine itself): UI elements hold their children and classes; nothing is laid out or drawn.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly HashSet<string> classList = new HashSet<string>();

        public string name;

        public int childCount => children.Count;

        public void Add(VisualElement child) => children.Add(child);
        public VisualElement ElementAt(int index) => children[index];
        public void AddToClassList(string className) => classList.Add(className);
        public bool ClassListContains(string className) => classList.Contains(className);
    }

    public class Label : VisualElement
    {
        public string text;
    }
}
