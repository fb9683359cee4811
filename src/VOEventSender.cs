/*
 * Turns an action into a broadcast event. The action's untagged target parameter becomes the event
 * action, its parameter becomes the event parameter, and the root action object's instance ID
 * becomes the observation text, before BaseEvent.ExecuteEvent dispatches it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Voyager
{
    //Add event system required for broadcasting events
    [RequireComponent(typeof(EventSystem))]
	public class VOEventSender : MOActionObject, IEventSender
	{
        /// <summary>
        /// Static, so each instance's Awake overwrites it with its own EventSystem.
        /// </summary>
        public static EventSystem appEventSystem;

        protected sealed override void MOActionObjectAwake()
        {
            appEventSystem = GetComponent<EventSystem>();
        }

        protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
        {
            VOEventData ed = new VOEventData();
            ed.eventAction = p_action.Target.UntaggedParameter;
            ed.eventParameter = p_action.GetParameter();
            ed.eventObs = p_action.ContainerData.rootMOActionObject.gameObject.GetInstanceID().ToString();
            DebugActionObject("Sending Event from: " + p_action.ContainerData.rootMOActionObject.gameObject.name + "\n\n" + ed.DebugData);
            BaseEvent.ExecuteEvent(ed);
            return true;
        }
    }
}
