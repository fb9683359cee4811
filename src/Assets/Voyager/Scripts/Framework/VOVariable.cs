/*
 * Declares a contract for resolving variable tags, singly or within a source string.
 */
using UnityEngine;

namespace Voyager
{
	public interface IVariable
    {
		string UntagVariables(string p_source);
		string GetVariable(string p_tag);
	}
}
