/*
 * Evaluates a condition by reading a left and a right value from two ServerBlocks and comparing
 * them with a relational operator through DataUtilities.EvaluateExpression. Both server blocks are
 * woken under an inner container built from this block, then started, before any evaluation reads
 * them.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Voyager
{
    [System.Serializable]
    public class ConditionBlock : ActionObject
    {

        #region fields
        [Tooltip("Left-side value source Server")]
        [SerializeField] private ServerBlock leftValue;
        [Tooltip("Condition between Left and Right")]
        [SerializeField] private RelationalOperator relation;
        [Tooltip("Right-side value source Server")]
        [SerializeField] private ServerBlock rightValue;
        #endregion fields


        #region protected methods
        protected sealed override void ActionObjectAwake()
        {
            Container innerContainer = new Container(container.rootMOActionObject, this);
            leftValue.Awake(innerContainer);
            rightValue.Awake(innerContainer);
        }

        protected sealed override void ActionObjectStart()
        {
            leftValue.Start();
            rightValue.Start();
        }
        #endregion protected methods


        #region public methods
        /// <summary>
        /// A disabled condition always counts as true.
        /// </summary>
        public bool EvaluateCondition()
        {
            if (State == ObjectState.Disabled)
            {
                return true;
            }

            // On the left side, a GameObject server with no object yields the literal "null". In
            // every other case, including a GameObject server that has an object, the left value
            // is the server's parameter.
            string left = (leftValue.ServerType == ObjectType.GameObject && leftValue.GetGameObject(null) == null) ? "null" : leftValue.GetParameter(null);
            GameObject rightObject = (rightValue.ServerType == ObjectType.GameObject) ? rightValue.GetGameObject(null) : null;
            // On the right side, a GameObject server yields its object's name, or "null" when
            // there is none. For example, an object named "Door" compares as "Door", while any
            // other server type yields its parameter.
            string right = (rightValue.ServerType == ObjectType.GameObject) ? (rightObject == null ? "null" : rightObject.name) : rightValue.GetParameter(null);
            bool retVal = DataUtilities.EvaluateExpression(left, relation, right);

            if (debugToConsole)
            {
                StringBuilder newStr = new StringBuilder();
                // Logs the operands and the result in the form "(left) relation (right) = result".
                newStr.Append("(").Append(left).Append(") ").Append(relation).Append(" (").Append(right).Append(") = ").Append(retVal).Append("\n");
                DebugActionObject(newStr.ToString());
            }

            return retVal;
        }
        #endregion public methods


        #region protected methods
        /// <summary>
        /// Changes go to leftValue or rightValue according to the action's keyword, with leftvalue
        /// checked first. Any other keyword returns false.
        /// </summary>
        protected sealed override bool ActionObjectSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("leftvalue"))
            {
                return leftValue.ExecuteAction(p_action, string.Empty);
            }

            if (p_action.ParmProfile.CheckParameter("rightvalue"))
            {
                return rightValue.ExecuteAction(p_action, string.Empty);
            }

            return false;
        }

        /// <summary>
        /// A condition exposes no readable parameters.
        /// </summary>
        protected sealed override string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            return null;
        }
        #endregion protected methods
    } // closes ConditionBlock { }
} // closes Voyager { }
