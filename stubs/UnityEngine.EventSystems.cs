// Stand-in for Unity's event system: the selected object, set by the scripts and read back.
namespace UnityEngine.EventSystems;

public class EventSystem
{
    public static EventSystem current { get; } = new EventSystem();
    public GameObject currentSelectedGameObject { get; private set; }
    public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
}
