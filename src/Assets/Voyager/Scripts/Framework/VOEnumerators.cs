using UnityEngine;
namespace Voyager
{
    #region ENUMERATORS
    public enum ExpressionOperator {Distance, LOS, IntegerRandomRange, FloatRandom, NumberSum, NumberSub, NumberMul, NumberDiv, VectorTo, Interpolation, Clamp, ClosestValue, SmoothStep, AngleFromLocalAxis, TimeCount, WrappedIntegerRange, AngleTo }


    // Action Operations comprise a set of pre-configured expressions of actions to be performed
    public enum ActionOperation 
    {
        None,
        Activate,
        Deactivate,
        SetParameter,
        DebugAction,
        WaitForSeconds,
        RelayAction,
        AddElement,
        RemoveElement,
        Toggle
    };

    // Operator that defines if parameter validation should evaluate ALL parameters (AND) or ANY parameter (OR)
    public enum LogicOperator { None, AND, OR }
    // Operator that defines type of comparison between parameter values to evaluate its validation
    public enum RelationalOperator {None, Equal, Greater, Less, Greaterequal, Lessequal, Different, Contains, IsContainedIn, EqualLowercase, DifferentLowercase}

    public enum IndexType { noindex, number, text }

	#endregion //ENUMERATORS
}
