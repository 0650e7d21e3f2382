// Stand-in for Unity's AbstractEventData (UnityEngine.EventSystems): event data that can be marked used.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        /// <summary>
        /// Nothing reads m_Used back; Unity also has used and Reset.
        /// </summary>
        protected bool m_Used;

        public virtual void Use() { m_Used = true; }
    }
}
