/*
 * Keeps a table of named entries as two parallel lists, field names and ServerBlock values, plus a
 * name-to-index lookup built from the field list. Awake builds the lookup and wakes every block
 * (and the default-table source) with the container, and Start then starts the value blocks. Set
 * requests relay the incoming action to the block found by name, or to every block. Add and remove
 * requests change both lists together and then rebuild the lookup. Get requests return a field
 * name by index, a joined name/value sequence, or the parameter or GameObject of a named block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voyager
{
  /// <summary>
  /// Structured data table with unique field,value pairs
  /// </summary>
  public class VOServerTable : MOActionObject
  {
    /// <summary>
    /// Its parameter is read as an index into value, both by DefaultTable and by the "default"
    /// lookup in MOActionObjectGetParameter.
    /// </summary>
    [Tooltip("Default table optional server")]
    [SerializeField] private ServerBlock defaultTableSource = default(ServerBlock);

    /// <summary>
    /// field[i] names value[i]. Lookups assume both lists have the same length, and the get methods
    /// refuse to answer when they differ.
    /// </summary>
    [Tooltip("Parameter Name")]
    [SerializeField] private List<String> field = null;
    [Tooltip("Parameter Value")]
    [SerializeField] private List<ServerBlock> value = null;

    /// <summary>
    /// Maps each field name to its position in the lists. It is rebuilt after every change to
    /// field, because removals shift positions and would leave stale indices.
    /// </summary>
    private Dictionary<string,int> dataKey = null;

    /// <summary>
    /// For example, a source parameter of "2" yields 2 and "abc" yields 0. The result is not
    /// checked against value.Count.
    /// </summary>
    public int DefaultTable
    {
      get
      {
        int defaultIndex;
        if( Int32.TryParse( defaultTableSource.GetParameter() , out defaultIndex) )
          return defaultIndex;
        return 0;
      }
    }

    /// <summary>
    /// The lookup is built before the blocks are woken, so lookups work as soon as Awake finishes.
    /// </summary>
    protected sealed override void MOActionObjectAwake()
    {
      //Clear Data
      InitializeDictionary();

      //Initialize new elements
      for( int i=0; i<value.Count; i++)
        value[i].Awake(container);

      defaultTableSource.Awake(container);
    }

    protected sealed override void MOActionObjectStart()
    {
      // Only the value blocks are started here. defaultTableSource is woken in Awake but not
      // started.
      for( int i=0; i<value.Count; i++)
        value[i].Start();
    }

    private void InitializeDictionary()
    {
      dataKey = DataUtilities.GetStringDictionary(field);
    }

    /// <summary>
    /// Both "relayto" and "value" text set the lookup name, and "value" is checked second, so it
    /// wins when both are present. An unindexed "value" is a broadcast, and "defaulttablesource"
    /// forwards the action to that block with the password.
    /// </summary>
    protected sealed override bool MOActionObjectSetParameter( ActionBlock p_action )
    {
      int index = -1;
      string fieldValue = String.Empty;
      string asString;

      //---------------------------------------
      if( p_action.ParmProfile.CheckParameter("relayto",IndexType.text,out asString) )
      {
        fieldValue = asString;
      }
      //---------------------------------------
      if( p_action.ParmProfile.CheckParameter("value",IndexType.text,out asString) )
      {
        fieldValue = asString;
      }
      //---------------------------------------
      if( p_action.ParmProfile.CheckParameter("value",IndexType.noindex) )
      {
        // traverse into V+ blocks...
        for( int i=0; i<value.Count; i++ )
        {
          // Each block is updated with the container before it receives the relayed action.
          value[i].UpdateServer(container);
          value[i].RelayAction(p_action);
        }
        return true;
      }
      //---------------------------------------
      if( p_action.ParmProfile.CheckParameter("defaulttablesource",IndexType.noindex,out asString) )
      {
        defaultTableSource.ExecuteAction(p_action,password);
        return true;
      }
      //---------------------------------------
      if( dataKey != null )
        if( dataKey.ContainsKey(fieldValue) )
          dataKey.TryGetValue( fieldValue, out index );

      // index stays -1 when the lookup is missing or the name is unknown, so nothing is relayed.
      if( index == -1 )
      {
        DebugActionObject($"Invalid Index ({fieldValue})");
        return false;
      }
      value[index].UpdateServer(container);
      value[index].RelayAction(p_action);
      return true;
    }

    protected sealed override bool MOActionObjectAddElement( ActionBlock p_action )
    {
      if ( p_action.ParmProfile.CheckParameter("value",IndexType.noindex) )
      {
        AddFieldValuePair(p_action);
      }
      else
      {
        DebugActionObject("INVALID: Target Parameter");
        return false;
      }
      return true;
    }

    private void AddFieldValuePair( ActionBlock p_action )
    {
      // The block that becomes the new value is the action's Source.
      ServerBlock valueSource = p_action.Source;

      if( valueSource != null )
      {
        string newKey;

        string asString;
        // The key comes from a text "field" parameter if present, otherwise from the block's
        // BaseName.
        if( p_action.ParmProfile.CheckParameter("field",IndexType.text,out asString) || 
          p_action.ParmProfile.CheckParameter("field",IndexType.text,out asString) )
        {
          // ... use the actual name parameter
          newKey = asString;
        }
        else
        {
          // ... create one based on the server block's name
          newKey = valueSource.BaseName;
        }

        // ... does this key already exist? Remove first?..
        if( dataKey != null )
        {
          // An existing key is never appended twice. With "overwrite", only the value slot is
          // replaced and the field is unchanged, so the lookup needs no rebuild. Without it, an
          // error is logged.
          if( dataKey.ContainsKey( newKey ) )
          {
            int index;
            if( dataKey.TryGetValue(newKey,out index) )
            {
              if( value[index] != null && p_action.ParmProfile.CheckParameter("overwrite",IndexType.noindex) )
              {
                value[index] = valueSource;
              }
              else
                DebugActionObject($"INVALID: Name ({newKey}) already exists. Add the 'overwrite' Parameter or remove the element first");
            }
            return;
          }
        }

        // ... RE-Create the array elements with new element
        field.Add( newKey );
        // Appending to both lists keeps them aligned. After the rebuild, the new key maps to the
        // old count, so with three pairs it maps to 3.
        value.Add( valueSource );

        // ... re-create dictionary array
        InitializeDictionary();
      }
      else
        DebugActionObject("INVALID: Server is null");
    }

    protected sealed override bool MOActionObjectRemoveElement( ActionBlock p_action )
    {
      // An unindexed "value" empties the whole table.
      if ( p_action.ParmProfile.CheckParameter("value",IndexType.noindex) )
      {
        field.Clear();
        value.Clear();
        InitializeDictionary();
        return true;
      }
      
      string stringValue; 
      int index;
      
      //------------------------------
      if( p_action.ParmProfile.CheckParameter("value",IndexType.text,out stringValue) )
      {
        // An unknown name leaves the table unchanged and still reports success.
        if( dataKey != null )
        {
          if( dataKey.ContainsKey( stringValue ) )
          {
            if( dataKey.TryGetValue(stringValue,out index) )
            {
              // Removing an entry shifts later entries down. For example, in a,b,c removing b
              // moves c from 2 to 1, so the lookup is rebuilt.
              value.RemoveAt(index);
              field.RemoveAt(index);
              InitializeDictionary();
              return true;
            }
            DebugActionObject($"Index ({index}) is not valid, list has ({field.Count}) elements");
            return false;
          }
        }
        return true;
      }
      //------------------------------
      else if( p_action.ParmProfile.CheckParameter("value",IndexType.number,out stringValue) )
      {
        // A numeric index must pass validation against the current field count before both lists
        // lose that slot.
        if( DataUtilities.ValidateIndex(stringValue,field.Count,out index,false) )
        {
          value.RemoveAt(index);
          field.RemoveAt(index);
          InitializeDictionary();
          return true;
        }
        DebugActionObject($"Index ({index}) is not valid, list has ({field.Count}) elements");
        return false;
      }
      //------------------------------
      
      DebugActionObject("INVALID: Action");
      return false;
    }

    /// <summary>
    /// The same separator joins each name to its value and each pair to the next, with none at the
    /// end. For example, fields a,b with values 1,2 give "a;1;b;2", or
    /// "a&amp;&amp;1&amp;&amp;b&amp;&amp;2" when the double-ampersand form is chosen.
    /// </summary>
    private string GetValueSequence( bool p_doubleampersand )
    {
      string insert = p_doubleampersand ? "&&" : ";";

      System.Text.StringBuilder valuePairs = new System.Text.StringBuilder();
      for( int i=0; i<value.Count; i++ )
      {
        string valuePair = value[i].GetParameter();
        valuePairs.Append(field[i]).Append(insert).Append(valuePair);
        if( i < value.Count - 1 )
          valuePairs.Append(insert);
      }
      
      return valuePairs.ToString();
    }

    /// <summary>
    /// Branches are tried in order: a numeric field index, an unindexed "value", "relayto" text,
    /// then "value" text. Only the last two fall through to the shared name lookup.
    /// </summary>
    protected sealed override string MOActionObjectGetParameter( ParameterProfile p_profile = null, string p_password = null )
    {
      string getLookup = String.Empty;
      string asString;
      
      // With mismatched list lengths, nothing is looked up and null is returned.
      if( field.Count != value.Count )
      {
        DebugActionObject("INVALID: Field and Value must have the same number of elements");
      }
      else
      {
        //-----------------------------------
        if( p_profile.CheckParameter("field",IndexType.number,out asString) )
        {
          int index;
          if( DataUtilities.ValidateIndex(asString,field.Count,out index,false) )
          {
            return field[index];
          }
          DebugActionObject($"Index ({index}) is not valid, list has ({field.Count}) elements");
        }
        //-----------------------------------
        else if( p_profile.CheckParameter("value",IndexType.noindex) )
        {
          return GetValueSequence(p_profile.CheckParameter("insert&&",IndexType.noindex));
        }
        //-----------------------------------
        else if( p_profile.CheckParameter("relayto",IndexType.text,out asString) )
        {
          getLookup = asString;
        }
        //-----------------------------------
        else if( p_profile.CheckParameter("value",IndexType.text,out asString) )
        {
          // "default" is matched ignoring case and selects the entry at the index held by
          // defaultTableSource. It returns that entry's parameter only when the index is valid.
          if( string.Equals(asString,"default",StringComparison.CurrentCultureIgnoreCase) )
          {
            int defaultIndex;
            if( DataUtilities.ValidateIndex(defaultTableSource.GetParameter(),value.Count,out defaultIndex,debugToConsole) )
            {
              return value[defaultIndex].GetParameter();
            }
          }
          else
            getLookup = asString;
        }

        // ... Same call regardless of parameter name
        if( dataKey != null && dataKey.ContainsKey( getLookup ) )
        {
          int index;
          if( dataKey.TryGetValue( getLookup, out index ) )
          {
            return value[index].GetParameter();
          }
        }
        else
          DebugActionObject($"INVALID: Value ({getLookup}) doesn't exist");
      }

      // Reached when the index or name does not resolve.
      return null;
    }

    /// <summary>
    /// Only a "value" text name is used here, and the named block's GameObject is returned. Unknown
    /// names or mismatched lists give null without logging.
    /// </summary>
    protected sealed override GameObject MOActionObjectGetGameObject( ParameterProfile p_profile = null, string p_password = null )
    {
      string getLookup = String.Empty;
      string asString;
      
      if( field.Count != value.Count )
      {
        DebugActionObject("INVALID: Field and Value must have the same number of elements");
      }
      else
      {
        //-----------------------------------
        if( p_profile.CheckParameter("value",IndexType.text,out asString) )
        {
          getLookup = asString;
        }

        if( dataKey != null )
        {
          if( dataKey.ContainsKey(getLookup) )
          {
            int index;
            if( dataKey.TryGetValue( getLookup, out index ) )
            {
              return value[index].GetGameObject();
            }
          }
        }
      }

      return null;
    }
  }
}
