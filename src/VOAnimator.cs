/*
 * Controls an Animator on the same GameObject, and a PlayableDirector if one is present, through
 * action blocks. The Animator is switched off in Awake and then set in Start to follow the
 * component state, so it only plays while the component is enabled. Activate actions stop, pause
 * or start the Animator and the timeline together. Set-parameter actions change the component
 * state, integer parameters, speed or triggers, and get-parameter reports whether layer 0 is in a
 * named state.
 */
using UnityEngine;
using UnityEngine.Playables;
namespace Voyager
{
	// Manipulates various parameters of the UNITY Animator
	[RequireComponent(typeof(Animator))]
	public class VOAnimator : MOActionObject
	{
		Animator animatorComp;
		/// <summary>
		/// Stays null when no PlayableDirector is on the object, which is why each use checks it
		/// first.
		/// </summary>
		UnityEngine.Playables.PlayableDirector timelineDirector;

		// MonoBehavior Functions:
		//---------------------
		
		protected sealed override void MOActionObjectAwake()
		{
			animatorComp = GetComponent<Animator>();
			timelineDirector= GetComponent<UnityEngine.Playables.PlayableDirector>();
			// Switching off here keeps the Animator from playing before Start applies the
			// component state.
			animatorComp.enabled = false;
		}

		protected sealed override void MOActionObjectStart()
		{
			OnComponentStateUpdate(componentState);
		}

		bool OnComponentStateUpdate(ObjectState p_newState) {
			// Any state other than Enabled turns the Animator off.
			animatorComp.enabled = p_newState == ObjectState.Enabled;
			return true;
		}

		// VOActionObject Functions:
		//---------------------
		protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
		{
			// Checks run in the order stop, pause, start, so a profile naming more than one only
			// performs the first.
			if (p_action.ParmProfile.CheckParameter("stop")) 
			{
				// Stop disables the Animator instead of zeroing its speed, so the start branch has
				// to enable it again.
				if (animatorComp != null)
					animatorComp.enabled = false;

				if (timelineDirector != null) 
					timelineDirector.Stop();

				return true;
			}
			else 
			if (p_action.ParmProfile.CheckParameter("pause")) 
			{
				// Speed 0 is only set on the root playable when the graph is valid; the Animator
				// stays enabled but frozen.
				if (timelineDirector != null && timelineDirector.playableGraph.IsValid())
					timelineDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
				if (animatorComp != null)
					animatorComp.speed = 0;
				return true;
			}
			else 
			if (p_action.ParmProfile.CheckParameter("start"))
			{
				if (timelineDirector != null)
				{
					timelineDirector.Play();
					// Play comes first so the graph exists before its speed is set; speed 1 also
					// undoes an earlier pause.
					timelineDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
				}
				if (animatorComp != null)
				{
					animatorComp.enabled = true;
					animatorComp.speed = 1;
				}
				return true;
			}

			DebugActionObject("INVALID: Action Target parameters", null);
			return false;
		}

		protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
		{
			// EXAMPLE:
			// componentstate = enabled 		; turns the animator component on

			if (p_action.ParmProfile.CheckParameter("componentstate")) {
				// The value must parse as an ObjectState, such as "enabled"; anything else falls
				// through to return false.
				if (p_action.GetParameter(null).EnumParameter<ObjectState>(out ObjectState newState)) { // ENABLE ANIMATOR COMPONENT
					OnComponentStateUpdate(newState);
					return true;
				}
			}
			else 
			
			if (p_action.ParmProfile.CheckParameter("int", IndexType.text, out string intName)) {
				// For int[health] = 3, intName is "health" and the Animator integer is set to 3; a
				// non-integer value returns false.
				if (int.TryParse(p_action.GetParameter(null), out int intValue)) {
					animatorComp.SetInteger(intName, intValue);
					return true;
				}
			}
			else
			
			if (p_action.ParmProfile.CheckParameter("speed")) {
				// https://docs.unity3d.com/ScriptReference/Animator-speed.html
				if (float.TryParse(p_action.GetParameter(null), out float speed))
					return SetAnimatorSpeed(speed);
			}
			else 
			
			if (p_action.ParmProfile.CheckParameter("trigger", IndexType.text, out string triggerText)) {
				// An empty trigger name is logged and falls through to return false.
				if (!string.IsNullOrEmpty(triggerText)) { // Sets a trigger parameter for the animator
					animatorComp.SetTrigger(triggerText);
					// THE TRIGGER WILL BE RESET TO FALSE UPON TRANSITION TO ANOTHER STATE OR ANOTHER TRIGGER COMMAND
					return true;
				}
				else 
					DebugActionObject("INVALID: Action Target parameter", null);
			}

			return false;
		}

		// Returns whether the animator is currently in the given state
		protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
		{
			if (p_profile != null && p_profile.CheckParameter("currentstate", IndexType.text, out string state)) {
				// The bool comes back as text, "True" or "False"; with no matching profile an
				// empty string is returned.
				return GetCurrentState(state).ToString();
			}

			return string.Empty;
		}

		bool GetCurrentState(string p_state)
		{
			if (animatorComp == null)
				animatorComp = GetComponent<Animator>();

			// Only layer 0 is checked.
			return animatorComp.GetCurrentAnimatorStateInfo(0).IsName(p_state);
		}

		// Play parameter: speed - Sets the animator speed (-1 backwards, 0 is pause, 0 <> 1 is slowdown, 1 normal, > 1 is fastforward)
		bool SetAnimatorSpeed(float p_speed)
		{
			// The Animator is fetched again here if Awake has not yet assigned it.
			if (animatorComp == null)
				animatorComp = GetComponent<Animator>();

			animatorComp.speed = p_speed;

			return true;
		}
	}
}
