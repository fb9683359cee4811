/*
 * Declares the delegate shapes and contracts through which components pass ActionBlock objects:
 * producing them, executing them on a server, or receiving them as messages.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Voyager
{
	public delegate void ActionHandler(ActionBlock p_action);
	public delegate void MonoActionHandler(ActionBlock p_action);


	#region INTERFACES

	public interface IEventSender { }
	public interface IActionBlock
    {
		ActionBlock GetActionBlock(ParameterProfile p_profile = null, string p_password = null);
	}
	public interface IActionServer
	{
		string BaseName { get; }
		bool ExecuteAction(ActionBlock p_action, string p_password);
		string GetParameter(ParameterProfile p_profile = null, string p_password = null);
		GameObject GetGameObject(ParameterProfile p_profile = null, string p_password = null);
	}
	/// <summary>
	/// Extends IEventSystemHandler, which makes it usable as a handler type for Unity's
	/// ExecuteEvents.
	/// </summary>
	public interface IMessageTarget : IEventSystemHandler
	{
		void ProcessMessage(ActionBlock p_action);
	}
	#endregion //INTERFACES
}
