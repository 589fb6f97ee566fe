using UnityEngine;

public enum ChatTabType
{
    kingdom = 0,
    alliance = 1,
    room = 2,
    personal = 3
}

// A row of tabs; the selected one is drawn highlighted.
public class PageTabsMonitor : MonoBehaviour
{
    public int currentTab;

    public void SetCurrentTab(int index, bool instant)
    {
        currentTab = index;
    }
}
