// Stand-in for UnityEngine.UI.Extensions: a horizontal scroll snap with pages; going to a page raises
// OnSelectionPageChangedEvent with the new page, which a scene wires to its handler.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable] public class SelectionPageChangedEvent : UnityEvent<int> { }

        public int StartingScreen;
        private int currentPage = -1;
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        public int CurrentPage => currentPage < 0 ? StartingScreen : currentPage;

        public void GoToScreen(int screenIndex)
        {
            if (screenIndex == CurrentPage) return;
            currentPage = screenIndex;
            OnSelectionPageChangedEvent.Invoke(screenIndex);
        }
    }
}
