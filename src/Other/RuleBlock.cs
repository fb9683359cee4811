/*
 * Runs a rule: enabled conditions are evaluated in order, and then either every success action or
 * every fail action is activated. A rule fires through activation, or, while receiving events, on
 * BaseEvent broadcasts that pass its action and parameter filters. Awake and Start pass the
 * lifecycle on to every condition and action block. OnEnable subscribes according to
 * receiveEvents, OnDestroy unsubscribes, and the last event seen is kept for parameter reads.
 */
using System;
using System.Text;
using UnityEngine;

namespace Voyager {
	[Serializable]
	public class RuleBlock : ActionObject {
		#region Variables

		[Tooltip("Will this Rule respond to Events from other Objects?")]
		[SerializeField]
		private bool receiveEvents = false;

		[Tooltip("Event Action Name")]
		[SerializeField]
		private string eventAction;

		[Tooltip("Event Parameter")]
		[SerializeField]
		private string eventParameter;

		[Tooltip("List of Rule Activation Criteria")]
		[SerializeField]
		private ConditionBlock[] condition;

		[Tooltip("Array of Actions activated when Conditions are met")]
		[SerializeField]
		private ActionBlock[] successAction;

		[Tooltip("Array of Actions activated when Conditions are NOT met")]
		[SerializeField]
		private ActionBlock[] failAction;

		/// <summary>
		/// Stored even while the rule is disabled; GetParameter reads its fields.
		/// </summary>
		private VOEventData lastEvent;
		/// <summary>
		/// Prevents the handler from being added twice, which would handle each event twice.
		/// </summary>
		private bool subscribedToEvents = false;

		#endregion
		#region Initialization

		/// <summary>
		/// Every condition and action block gets a container made of the root object and this rule.
		/// </summary>
		protected sealed override void ActionObjectAwake() {
			Container awakeContainer = new Container(container.rootMOActionObject, this);

			for (int i = 0; i < condition.Length; i++) {
				condition[i].Awake(awakeContainer);
			}

			for (int i = 0; i < successAction.Length; i++) {
				successAction[i].Awake(awakeContainer);
			}

			for (int i = 0; i < failAction.Length; i++) {
				failAction[i].Awake(awakeContainer);
			}
		}

		/// <summary>
		/// Each enable subscribes or unsubscribes according to receiveEvents.
		/// </summary>
		protected sealed override void ActionObjectOnEnable() {
			ChangeEventRegistryState(receiveEvents);
		}

		protected sealed override void ActionObjectStart() {
			for (int i = 0; i < condition.Length; i++) {
				condition[i].Start();
			}

			for (int i = 0; i < successAction.Length; i++) {
				successAction[i].Start();
			}

			for (int i = 0; i < failAction.Length; i++) {
				failAction[i].Start();
			}
		}

		#endregion
		#region Activation

		protected sealed override void ActionObjectOnDestroy() {
			ChangeEventRegistryState(false);
		}

		protected sealed override bool ActionObjectActivate(ActionBlock p_action) {
			return EvaluateRuleBlock();
		}

		/// <summary>
		/// "receiveevents" takes "true" or "false" in any letter case; other text is caught and
		/// rejected. "success" or "fail" with a number runs that single action at once, without
		/// checking any condition.
		/// </summary>
		protected sealed override bool ActionObjectSetParameter(ActionBlock p_action) {
            if (p_action.ParmProfile.CheckParameter("receiveevents", IndexType.noindex)) {
                string receiveEvents = p_action.GetParameter();
                try {
                    ChangeEventRegistryState(bool.Parse(receiveEvents));
                } catch {
                    if (debugToConsole) {
                        DebugActionObject("INVALID: Action Source value");
                    }
                    return false;
                }
                return true;
            } else if (p_action.ParmProfile.CheckParameter("ruleaction", IndexType.noindex)) {
                eventAction = p_action.GetParameter();
                return true;
            } else if (p_action.ParmProfile.CheckParameter("ruleparameter", IndexType.noindex)) {
                eventParameter = p_action.GetParameter();
                return true;
			} else if (p_action.ParmProfile.CheckParameter("success", IndexType.number, out indexValue)) {
				int index;
				if (!DataUtilities.ValidateIndex(indexValue, successAction.Length, out index, debugToConsole)) {
					return false;
				}
				successAction[index].ExecuteAction(p_action, string.Empty);
				return true;
			} else if (p_action.ParmProfile.CheckParameter("fail", IndexType.number, out indexValue)) {
				int index;
				if (!DataUtilities.ValidateIndex(indexValue, failAction.Length, out index, debugToConsole)) {
					return false;
				}
				failAction[index].ExecuteAction(p_action, string.Empty);
				return true;
			}
			return false;
		}

		#endregion
		#region Private Functions

		/// <summary>
		/// Every condition is evaluated, but only an enabled one can reject. The first enabled
		/// false stops the loop and runs the fail actions. If no condition is enabled, the success
		/// actions run. Example: [enabled true, disabled false, enabled false] fails at the third
		/// condition.
		/// </summary>
		public bool EvaluateRuleBlock() {
			for (int i = 0; i < condition.Length; i++) {
				bool result = condition[i].EvaluateCondition();
				if (condition[i].State == ObjectState.Enabled && result == false) {
					if (debugToConsole) {
						DebugActionObject("Condition (" + condition[i].BaseName + ") rejected");
					}
					ExecuteFailActions();
					return false;
				}
			}
			if (debugToConsole) {
				DebugActionObject("Conditions passed");
			}
			ExecuteSuccessActions();
			return true;
		}

		/// <summary>
		/// "{ignore}" skips either filter. A parameter filter of "{instanceid}" is compared with
		/// the root GameObject's instance id as decimal text. All comparisons ignore case.
		/// </summary>
		private bool ValidateEvent(VOEventData p_eventData) {
			if (!string.Equals(eventAction, "{ignore}", StringComparison.OrdinalIgnoreCase) && !string.Equals(eventAction, p_eventData.eventAction, StringComparison.OrdinalIgnoreCase)) {
				if (debugToConsole) {
					StringBuilder msg = new StringBuilder("Event Action rejected.\nExpected (");
					msg.Append(eventAction).Append("), Received (" + p_eventData.eventAction + ")\n");
					if (debugToConsole) {
						DebugActionObject(msg.ToString());
					}
				}
				return false;
			}

			if (!string.Equals(eventParameter, "{ignore}", StringComparison.OrdinalIgnoreCase)) {
				string param;
				if (string.Equals(eventParameter, "{instanceid}", StringComparison.OrdinalIgnoreCase)) {
					param = container.rootMOActionObject.gameObject.GetInstanceID().ToString();
				} else {
					param = eventParameter;
				}
				if (!string.Equals(p_eventData.eventParameter, param, StringComparison.OrdinalIgnoreCase)) {
					if (debugToConsole) {
						StringBuilder msg = new StringBuilder("Event Parameter rejected.\nExpected (");
						msg.Append(param).Append("), Received (" + p_eventData.eventParameter + ")\n");
						if (debugToConsole) {
							DebugActionObject(msg.ToString());
						}
					}
					return false;
				}
			}

			if (debugToConsole) {
				DebugActionObject("Event passed");
			}

			return true;
		}

		private void ExecuteSuccessActions() {
			for (int i = 0; i < successAction.Length; i++) {
				successAction[i].Activate();
			}
		}

		private void ExecuteFailActions() {
			for (int i = 0; i < failAction.Length; i++) {
				failAction[i].Activate();
			}
		}

		#endregion
		#region Event Functions

		/// <summary>
		/// Removing a handler that is not attached has no effect in C#, so unsubscribing needs no
		/// guard.
		/// </summary>
		public void ChangeEventRegistryState(bool p_state) {
			if (p_state) {
				if (!subscribedToEvents) {
					BaseEvent.OnMessageEvent += ExecuteEvent;
				}
			} else {
				BaseEvent.OnMessageEvent -= ExecuteEvent;
			}
			receiveEvents = p_state;
			subscribedToEvents = p_state;
		}

		/// <summary>
		/// A disabled rule still records the event. An event that passes the filters goes to the
		/// inherited Activate.
		/// </summary>
		private void ExecuteEvent(VOEventData p_evData) {
			lastEvent = p_evData;
            if (state == ObjectState.Disabled) {
                return;
            }

			if (debugToConsole) {
				StringBuilder msg = new StringBuilder("Received Event:\n");
				msg.Append(p_evData.DebugData);
				DebugActionObject(msg.ToString());
			}
			if (ValidateEvent(p_evData)) {
				Activate();
			}
		}

		#endregion
		#region Get Parameter

		/// <summary>
		/// "eventparameter" and "eventaparameter" both return the event parameter; a null profile
		/// or any other name returns null.
		/// </summary>
		protected sealed override string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null) {
			if (p_profile != null) {
				if (p_profile.CheckParameter("eventaction")) {
					return lastEvent.eventAction;
				} else if (p_profile.CheckParameter(new string[] { "eventparameter", "eventaparameter" })) {
					return lastEvent.eventParameter;
				} else if (p_profile.CheckParameter("eventobs")) {
					return lastEvent.eventObs;
				}
			}
			return null;
		}

		#endregion
	}
}
