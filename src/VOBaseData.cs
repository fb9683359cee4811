using UnityEngine;


namespace Voyager
{
	// Base class for creating a unique Dataset that implements various data objects
	public abstract class VOBaseData : MOActionObject
	{
		/// <summary>
		/// Each MOActionObject hook is sealed here and forwarded to a matching BaseData method, so
		/// subclasses of this class override only the BaseData methods.
		/// </summary>
		protected sealed override void MOActionObjectAwake()
		{
			BaseDataAwake();
		}

		protected sealed override void MOActionObjectStart()
		{
			BaseDataStart();
		}

		// base data object: convert message to action
		protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
		{
			return BaseDataActivate(p_action);
		}

		// base data object: convert message to action
		protected sealed override bool MOActionObjectRelayAction(ActionBlock p_action)
		{
			return BaseDataRelayAction(p_action);
		}
	
		// base data object: deactivate
		protected sealed override bool MOActionObjectDeactivate(ActionBlock p_action)
		{
			return BaseDataDeactivate(p_action);
		}

		// base data object: set a parameter
		protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
		{
			return BaseDataSetParameter(p_action);
		}

		// base data object: add to the data set
		protected sealed override bool MOActionObjectAddElement(ActionBlock p_action)
		{
			return BaseDataAddElement(p_action);
		}

		// base data object: remove from the data set
		protected sealed override bool MOActionObjectRemoveElement(ActionBlock p_action)
		{
			return BaseDataRemoveElement(p_action);
		}

		// base data object: get a parameter
		protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
		{
			return BaseDataGetParameter(p_profile, p_password);
		}
		/// <summary>
		/// Empty defaults, so a subclass overrides only the lifecycle steps it needs.
		/// </summary>
		protected virtual void BaseDataAwake() { }
		protected virtual void BaseDataOnEnable() { }
		protected virtual void BaseDataStart() { }

		/// <summary>
		/// The defaults below log through DebugActionObject and return false, so an action that a
		/// subclass does not handle is reported as not handled.
		/// </summary>
		protected virtual bool BaseDataActivate(ActionBlock p_action)
		{
			DebugActionObject("BaseDataActivate: Not implemented", null);
			return false;
		}

		protected virtual bool BaseDataRelayAction(ActionBlock p_action)
		{
			DebugActionObject("BaseDataRelayAction: Not implemented", null);
			return false;
		}

		protected virtual bool BaseDataDeactivate(ActionBlock p_action)
		{
			DebugActionObject("BaseDataDeactivate: Not implemented", null);
			return false;
		}

		protected virtual bool BaseDataSetParameter(ActionBlock p_action)
		{
			DebugActionObject("BaseDataSetParameter: Not implemented", null);
			return false;
		}

		protected virtual bool BaseDataAddElement(ActionBlock p_action)
		{
			DebugActionObject("BaseDataAddElement: Not implemented", null);
			return false;
		}

		protected virtual bool BaseDataRemoveElement(ActionBlock p_action)
		{
			DebugActionObject("BaseDataRemoveElement: Not implemented", null);
			return false;
		}

		/// <summary>
		/// Both arguments are passed through unchanged. The default returns null, not an empty
		/// string, when no parameter is provided.
		/// </summary>
		protected virtual string BaseDataGetParameter(ParameterProfile p_profile = null, string p_password = null)
		{
			DebugActionObject("BaseDataGetParameter not implemented", null);
			return null;
		}
	}
}
