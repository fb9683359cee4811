/*
 * Keeps a list of named StructuredStringList tables, plus a ServerBlock that names a default
 * table. Actions pick a table by name (with optional partial matching), by index, or by the word
 * "default", and either forward the action to that table or change the list itself. Pasting walks
 * a VODataBase source down through datasets, tables and rows. In each row, invID names the target
 * table, which is created when missing, and infVal supplies the values added to it. GetParameter
 * reads from a selected table or reports a table's index, falling back to "keynotfound".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voyager
{
  /// <summary>
  /// Structured data table with unique field,value pairs
  /// </summary>
  public class VOStringTable : VOBaseData
  {
    [Tooltip("Default table optional server")]
    [SerializeField] private ServerBlock defaultTable = null;
    [Tooltip("List of Structured String Tables")]
    [SerializeField] private List<StructuredStringList> table = null;

    /// <summary>
    /// An empty default name becomes "0". When ValidateIndex accepts the name as an index, the
    /// resolved index is returned as text; otherwise the name comes back unchanged, so callers can
    /// still look it up as a table name. Example: "1" with three tables returns "1".
    /// </summary>
    public string DefaultTable
    {
      get
      {
        string defaultTableName = defaultTable.GetParameter();
        if( string.IsNullOrEmpty(defaultTableName) )
          defaultTableName = "0";

        int index;
        if( DataUtilities.ValidateIndex(table,defaultTableName,out index,debugToConsole) )
          defaultTableName = index.ToString();

        return defaultTableName;
      }
    }

    protected sealed override void BaseDataAwake()
    {
      for( int i=0; i<table.Count; i++ )
        table[i].Awake(container);

      // The default-table server block is bound after every table has been initialised.
      defaultTable.Awake(container);
    }

    protected sealed override void BaseDataStart()
    {
      for( int i=0; i<table.Count; i++ )
        table[i].Start();
    }

    protected sealed override bool BaseDataActivate( ActionBlock p_action )
    {
      // The keys are tested in this order, and the first match wins, so an action carrying several
      // keys only performs the earliest one.
      if( p_action.ParmProfile.CheckParameter("pastedatabase") )
        return PasteDatabase(p_action);
      else if( p_action.ParmProfile.CheckParameter("pastevaluesequence") )
        return PasteValueSequence(p_action);
      else if( p_action.ParmProfile.CheckParameter("clear") )
      {
        Clear();
        return true;
      }

      DebugActionObject("INVALID: Action Target Parameter",p_action);
      return false;
    }

    protected sealed override bool BaseDataSetParameter( ActionBlock p_action )
    {
      // Starting at -1 makes a profile with neither a text nor a numeric table parameter fail at
      // the index check below.
      int index = -1;
      string asString;
      
      // ... use the table's NAME!
      if( p_action.ParmProfile.CheckParameter("table",IndexType.text,out asString) )
      {
        if( string.Equals(asString,"default",StringComparison.CurrentCultureIgnoreCase) )
          asString = DefaultTable;

        // Lookup by name comes first, then the same text is tried as an index. For example,
        // "default" resolving to "1" finds table 1 unless some table is actually named "1".
        if( !DataUtilities.GetTableIndex<StructuredStringList>(table,asString,p_action.ParmProfile.CheckParameter("contain"),out index,false) && !DataUtilities.ValidateIndex(table,asString,out index,debugToConsole) )
        {
          return false;
        }
      }
      // ... use the table's INDEX
      else if( p_action.ParmProfile.CheckParameter("table",IndexType.number,out asString) )
      {
        if( !DataUtilities.ValidateIndex(table,asString,out index,debugToConsole) )
          return false;
      }

      if( index < 0 )
        return false;

      // Uses the Password property here, while the add and remove paths forward with an empty
      // password.
      table[index].ExecuteAction(p_action,Password);
      return true;
    }

    protected sealed override bool BaseDataAddElement( ActionBlock p_action )
    {
      string asString;
      if ( p_action.ParmProfile.CheckParameter("table",IndexType.text,out asString) ||
      p_action.ParmProfile.CheckParameter("table",IndexType.number,out asString) )
      {
        if( string.Equals(asString,"default",StringComparison.CurrentCultureIgnoreCase) )
          asString = DefaultTable;

        int index;
        // A table that cannot be found is skipped, yet the method still returns true because a
        // table parameter was present.
        if( DataUtilities.GetTableIndex<StructuredStringList>(table,asString,false,out index,false) || DataUtilities.ValidateIndex( table, asString, out index, debugToConsole) )
        {
          table[index].ExecuteAction(p_action,"");
        }
        return true;
      }
      
      // ... create new table
      if ( p_action.ParmProfile.CheckParameter("table",IndexType.noindex) )
      {
        // A table parameter without an index creates a table named by the action's parameter; a
        // duplicate name makes creation fail and the method returns false.
        return CreateTable( p_action.GetParameter(), false ) != null;
      }

      if( debugToConsole )
        DebugActionObject("INVALID: Action Target Parameter");
      return false;
    }

    private void Clear()
    {
      // Drops every table from the list with no per-table teardown; indices held elsewhere,
      // including the default table index, no longer match.
      table.Clear();
    }

    private bool PasteDatabase( ActionBlock p_action )
    {
      VODataBase data;
      if( !p_action.Source.GetDataBase(out data) )
        return false;

      // With a set selector, only that dataset is pasted and its result is returned. Without one,
      // every dataset is pasted, individual failures are ignored, and the result is true.
      if( p_action.Source.ParmProfile.CheckParameter( "set", IndexType.number ) || p_action.Source.ParmProfile.CheckParameter( "set", IndexType.text ) )
      {
        int index;
        if( data.GetDataSetIndex(p_action.Source.ParmProfile,out index) )
          return PasteDataSet( data.Set[index], p_action );
      }
      else
      {
        // ... for all datasets
        for( int i=0; i<data.Set.Count; i++ )
          PasteDataSet( data.Set[i], p_action );
        return true;
      }
      return false;
    }
  
    private bool PasteDataSet( DataSet p_dataSet, ActionBlock p_action )
    {
      // Same pattern one level down: one selected table and its result, or all tables with the
      // result forced to true.
      if( p_action.Source.ParmProfile.CheckParameter( "table", IndexType.number ) || p_action.Source.ParmProfile.CheckParameter( "table", IndexType.text ) )
      {
        int index;
        if( p_dataSet.GetDataTableIndex(p_action.Source.ParmProfile,out index) )
          return PasteDataTable( p_dataSet.Table[index], p_action );
      }
      else
      {
        // ... for all Tables
        for( int i=0; i<p_dataSet.Table.Count; i++ )
          PasteDataTable( p_dataSet.Table[i], p_action );
        return true;
      }
      return false;
    }

    private bool PasteDataTable( DataTable p_dataTable, ActionBlock p_action )
    {
      // The paste options come from the action's own profile, while the row selection below comes
      // from the source's profile.
      bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
      bool escapeEscapes = p_action.ParmProfile.CheckParameter("escape&&");
      bool containsTable = p_action.ParmProfile.CheckParameter("contains");

      string asString;
      // A numeric row pastes that single row. The text "default" uses the table's DefaultRow. Any
      // other text row value matches nothing and returns false.
      if( p_action.Source.ParmProfile.CheckParameter("row",IndexType.number) )
      {
        DataTable.RowFields fields;
        if( p_dataTable.GetRow( p_action.Source.ParmProfile, out fields ) )
        {
          // GetTable creates the target table when it is missing, so it is null only when creation
          // was refused.
          var table = GetTable( fields.invID, containsTable );
          if(table!=null)
            table.AddValues( fields.infVal, escapeEscapes, overwrite );
          return true;
        }
      }
      else if( p_action.Source.ParmProfile.CheckParameter("row",IndexType.text,out asString) )
      {
        if( string.Equals(asString,"default",StringComparison.CurrentCultureIgnoreCase) )
        {
          int defaultRowIndex = p_dataTable.DefaultRow;
          if( DataUtilities.ValidateIndex( p_dataTable.Row, defaultRowIndex, debugToConsole ) )
          {
            DataTable.RowFields fields = p_dataTable.Row[defaultRowIndex];
            var table = GetTable( fields.invID, containsTable );
            if(table!=null)
              table.AddValues( fields.infVal, escapeEscapes, overwrite );
            return true;
          }
        }
      }
      else
      {
        // ... for all Rows
        for( int i=0; i < p_dataTable.RowCount; i++ )
        {
          DataTable.RowFields fields = p_dataTable.Row[i];
          var table = GetTable( fields.invID, containsTable );
          if(table!=null)
            table.AddValues( fields.infVal, escapeEscapes, overwrite );
        }
        return true;
      }
      return false;
    }

    private bool PasteValueSequence( ActionBlock p_action )
    {
      string asString;
      if ( p_action.ParmProfile.CheckParameter("table",IndexType.text,out asString) )
      {
        // A missing table is created first, so a value sequence always has a destination; the
        // method reports true even when no table was obtained.
        var table = GetTable( asString, p_action.ParmProfile.CheckParameter("contains") );
        if(table!=null)
          table.ExecuteAction(p_action,"");
        return true;
      }
      return false;
    }

    private StructuredStringList GetTable( string p_tableName, bool p_contains = false )
    {
      int tableIndex;
      // Lookup and creation use the same contains flag, so a partial-match hit reuses an existing
      // table instead of creating a new one.
      if( DataUtilities.GetTableIndex<StructuredStringList>( table, p_tableName, p_contains, out tableIndex, debugToConsole ) )
        // ... get the desired table/structure
        return table[tableIndex];
      else
        // ... create the desired table/structure
        return CreateTable(p_tableName,p_contains);
    }

    private StructuredStringList CreateTable( string p_tableName, bool p_contain = false )
    {
      int tableIndex;
      // Duplicate names are rejected with null, which makes table names unique within the list.
      if( DataUtilities.GetTableIndex<StructuredStringList>(table,p_tableName,p_contain,out tableIndex,false) )
      {
        if( debugToConsole )
          DebugActionObject($"INVALID: Table ({p_tableName}) already exists at index ({tableIndex})");
        return null;
      }

      // ... create the new table/structure
      StructuredStringList newTable = StructuredStringList.Create(p_tableName);
      // The new table is appended, so its index equals the previous count, and it is bound to the
      // container only after it joins the list.
      table.Add(newTable);
      newTable.Awake(container);

      return newTable;
    }

    protected sealed override bool BaseDataRemoveElement( ActionBlock p_action )
    {
      string asString;
      if( p_action.ParmProfile.CheckParameter("table",IndexType.text,out asString) ||
        p_action.ParmProfile.CheckParameter("table",IndexType.number,out asString) )
      {
        if( string.Equals(asString,"default",StringComparison.CurrentCultureIgnoreCase) )
          asString = DefaultTable;

        int index;
        if( DataUtilities.GetTableIndex<StructuredStringList>( table, asString, p_action.ParmProfile.CheckParameter("contain"), out index,false) || DataUtilities.ValidateIndex(table,asString,out index,debugToConsole) )
        {
          // With "value", the removal happens inside the table. Otherwise the whole table is
          // removed and later ones shift down: removing index 0 of three tables moves the former
          // index 2 to 1.
          if( p_action.ParmProfile.CheckParameter("value") )
            table[index].ExecuteAction(p_action,"");
          else
            table.RemoveAt(index);
        }
        return true;
      }
      
      // A table parameter without an index empties the whole list.
      if( p_action.ParmProfile.CheckParameter("table",IndexType.noindex) )
      {
        table.Clear();
        return true;
      }

      if( debugToConsole )
        DebugActionObject("INVALID: Action Target Parameter");
      return false;
    }

    protected sealed override string BaseDataGetParameter( ParameterProfile p_profile = null, string p_password = null )
    {
      string asString;
      if( p_profile.CheckParameter("table",IndexType.number,out asString) )
      {
        int index;
        if( DataUtilities.ValidateIndex(table,asString,out index,debugToConsole) )
        {
          return table[index].GetParameter(p_profile);
        }
      }
      else if( p_profile.CheckParameter("table",IndexType.text,out asString) )
      {
        if( string.Equals(asString,"default",StringComparison.CurrentCultureIgnoreCase) )
        {
          int index;
          // "default" goes through DefaultTable and is used only as an index; a default name that
          // is not an index finds nothing here.
          if( DataUtilities.ValidateIndex(table,DefaultTable,out index,debugToConsole) )
          {
            return table[index].GetParameter(p_profile);
          }
        }
        else
        {
          int index;
          if( DataUtilities.GetTableIndex<StructuredStringList>( table, asString, p_profile.CheckParameter("contain"), out index, debugToConsole ) )
          {
            return table[index].GetParameter(p_profile);
          }
        }
      }
      else if ( p_profile.CheckParameter("indexof",IndexType.text,out asString) )
      {
        int index;
        // The lookup result is ignored, so whatever GetTableIndex left in index is returned as
        // text, whether or not a table matched.
        DataUtilities.GetTableIndex<StructuredStringList>(table,asString,p_profile.CheckParameter("contain"),out index, debugToConsole );
        return index.ToString();
      }
      // Returned when no table parameter matched or the selected table could not be found.
      return "keynotfound";
    }
  }
}
