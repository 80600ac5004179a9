// Plain stand-ins for UnityEngine.EventSystems: the pointer click handler and its event data.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Unity's takes the EventSystem; a plain one is enough here.</summary>
    public class PointerEventData
    {
        public Vector2 position;
    }
}
