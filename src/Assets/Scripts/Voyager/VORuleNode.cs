/*
 * Holds an ordered list of RuleBlocks and forwards the Unity lifecycle and actions to them.
 * Activate, Deactivate and SetParameter go through RelayToRuleBlock, which picks one rule by a
 * numeric "rule" index or every rule when the parameter has no index. An Activate carrying
 * "validatelock" instead tests lock conditions against local variables and stores the outcome in
 * the "validatelockresult" variable rather than returning it. A lock string is a ';'-separated set
 * of conditions that must all hold, while a lock table passes when any single row's lock string
 * passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voyager
{
  /// <summary>
  /// Rule node object for conditional execution
  /// </summary>
  public class VORuleNode : MOActionObject
  {
    [Tooltip("Array of Ruleblocks")]
    [SerializeField] private List<RuleBlock> rule = null;

    protected sealed override void MOActionObjectAwake()
    {
      // Each block is bound to this object's container before any of its other lifecycle calls.
      for( int i=0; i<rule.Count; i++ )
        rule[i].Awake(container);
    }

    protected sealed override void MOActionObjectOnEnable()
    {
      for( int i=0; i<rule.Count; i++ )
        rule[i].OnEnable();
    }

    protected sealed override void MOActionObjectStart()
    {
      for( int i=0; i<rule.Count; i++ )
        rule[i].Start();
    }

    protected sealed override void MOActionObjectOnDestroy()
    {
      for( int i=0; i<rule.Count; i++ )
        rule[i].OnDestroy();
    }

    protected sealed override bool MOActionObjectActivate( ActionBlock p_action )
    {
      //Validate variable locks directly...
      if( p_action.ParmProfile.CheckParameter("validatelock") )
        return ValidateVariableLock(p_action);

      //Otherwise look for valid rule node, rule index, and relay to the RuleBlock Activate
      return RelayToRuleBlock(p_action);
    }

    protected sealed override bool MOActionObjectDeactivate( ActionBlock p_action )
    {
      return RelayToRuleBlock(p_action);
    }

    protected sealed override bool MOActionObjectSetParameter( ActionBlock p_action )
    {
      return RelayToRuleBlock(p_action);
    }

    /// <summary>
    /// This is the Unity message itself, separate from MOActionObjectOnDestroy; it unregisters
    /// every rule from global event changes so destroyed rules stop receiving events.
    /// </summary>
    private void OnDestroy()
    {
      // Stop listening for global event changes...
      for( int i=0; i < rule.Count; i++ )
        rule[i].ChangeEventRegistryState(false);
    }

    public void SetAllRulesEventRegistration( bool p_state )
    {
      for( int i=0; i < rule.Count; i++ )
        rule[i].ChangeEventRegistryState(p_state);
    }

    private bool RelayToRuleBlock( ActionBlock p_action )
    {
      //Relay Action to specified RuleBlock
      string asString;
      // A numeric index must parse and lie in range. For example, with three rules index 2 relays
      // to rule[2], while 3 or -1 logs an error and returns false without touching any rule.
      if( p_action.ParmProfile.CheckParameter("rule",IndexType.number,out asString) )
      {
        int index;
        if( Int32.TryParse( asString, out index ) && index >= 0 && index < rule.Count )
        {
          // The action is passed on with this object's password, so the RuleBlock performs it
          // under the same access.
          rule[index].ExecuteAction(p_action,password);
          return true;
        }
        DebugActionObject("INVALID: Action Parameter Index");
        return false;
      }
      else if( p_action.ParmProfile.CheckParameter("rule",IndexType.noindex) )
      {
        //relay to ALL RULES
        for( int i=0; i<rule.Count; i++ )
          rule[i].ExecuteAction(p_action,password);
        return true;
      }
      DebugActionObject("INVALID: Action Parameter Profile");
      return false;
    }

    private bool ValidateVariableLock( ActionBlock p_action )
    {
      if( p_action == null )
        return false;

      bool result;
      // A database source supplies a table of lock rows; any other source supplies a single lock
      // string through its parameter.
      if( p_action.Source.ServerType == ObjectType.VODataBase )
      {
        DataTable asTable = p_action.Source.GetDataTable();
        result = ValidateVariableLock(asTable);
      }
      else
      {
        result = ValidateVariableLock( p_action.GetParameter() );
      }

      // Stored as "True" or "False"; the method still returns true because the action itself
      // succeeded whatever the lock outcome.
      SetVariable( "validatelockresult", result.ToString() );

      return true;
    }

    /// <summary>
    /// Array of conditional strings to test against dictionary of local variables
    /// </summary>
    public bool ValidateVariableLock( DataTable p_lockTable )
    {
      // A null or empty table yields false. The rows are OR-ed, and the loop stops at the first
      // row that passes.
      bool result = false;

      if( p_lockTable != null )
      {
        for( int i=0; i < p_lockTable.RowCount; i++ )
        {
          if( ValidateVariableLock( p_lockTable.Row[i].infVal ) )
          {
            result = true;
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Provided conditional string to test against dictionary of local variables
    /// </summary>
    public bool ValidateVariableLock( string p_lock )
    {
      //Parce apart the conditions and validate true/false against local variables
      string[] conditions = p_lock.Split(';');
      // Starts true and becomes false if any condition fails or cannot be parsed. The loop never
      // stops early, so every condition is evaluated and logged. Example: two conditions where
      // only the second fails give false.
      bool result = true;

      for( int i=0; i < conditions.Length; i++ )
      {
        // ... validate the condition!
        string variable;
        RelationalOperator operation;
        string testValue;
        if( DataUtilities.GetConditionParameters( conditions[i], out variable, out operation, out testValue ) )
        {
          if( DataUtilities.EvaluateExpression( GetVariable(variable), operation, testValue ) )
          {
            if( debugToConsole )
              DebugActionObject( $"Validate Lock ({p_lock}):\n{GetVariable(variable)} {operation} {testValue} = true");
          }
          else
          {
            if( debugToConsole )
              DebugActionObject( $"Validate Lock ({p_lock}):\n{GetVariable(variable)} {operation} {testValue} = false");
            result = false;
          }
        }
        else
        {
          result = false;
        }
      }
      if( debugToConsole )
        DebugActionObject( $"Validate Lock result = {result}");

      return result;
    }

    //Activate the specified rule
    public void ActivateRule( int p_rule )
    {
      // An out-of-range index is silently ignored, and the rule's evaluation result is discarded
      // here.
      if( DataUtilities.ValidateIndex<RuleBlock>(rule,p_rule,false) )
      {
        rule[p_rule].EvaluateRuleBlock();
      }
    }

    //Evaluate the specified rule
    public bool EvaluateRule( int p_rule )
    {
      // An invalid index reads as a failed rule instead of throwing.
      if( !DataUtilities.ValidateIndex<RuleBlock>(rule,p_rule,false) )
        return false;

      return rule[p_rule].EvaluateRuleBlock();
    }

    /// <summary>
    /// Return Specified/Ordered Rule element Source
    /// </summary>
    protected sealed override string MOActionObjectGetParameter( ParameterProfile p_profile = null, string p_password = null )
    {
      int index;
      string asString;

      if( p_profile == null )
        return null;

      // Only a numeric rule index is answered; every other profile yields null.
      if( p_profile.CheckParameter("rule",IndexType.number,out asString) )
      {
        if( DataUtilities.ValidateIndex( asString, rule.Count, out index, false ) )
        {
          return rule[index].GetParameter(p_profile);
        }
      }

      return null;
    }
  }
}
