/*
 * Declares nested lookup contracts: a database yields sets, tables and rows, a set yields tables
 * and rows, and a table yields rows.
 */
using UnityEngine;

namespace Voyager
{
	#region INTERFACES

	public interface IDataBase
	{
		bool GetDataBase(out VODataBase p_database);
		DataSet GetDataSet(ParameterProfile p_profile = null, string p_password = null);
		DataTable GetDataTable(ParameterProfile p_profile = null, string p_password = null);
		/// <summary>
		/// Here the profile has no default, and the row comes back through the out parameter.
		/// </summary>
		bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row);
	}

	public interface IDataSet
	{
		DataTable GetDataTable(ParameterProfile p_profile = null, string p_password = null);
		bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row);
	}
	public interface IDataTable
	{
		bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row);
	}
	#endregion //INTERFACES

}
