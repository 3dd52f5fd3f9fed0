/*
 * Resolves a matrix tail path to the one parameter it names, for the set, subscribe and
 * unsubscribe commands. Paths follow the same layout that GetDirectory lists. Any shape that is
 * not recognised, and any unknown signal, connection or parameter number, yields null.
 */
using System;
using System.Linq;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    internal static class MatrixContent
    {
        public static IParameter GetAssociatedParameterOrNull(IMatrixNode node, ObjectIdentifier tail)
        {
            // Label paths have four elements. For example, [LabelsNode, 1, 2, 6] selects the label
            // of source 6.
            if (tail.Count == 4 && tail[0] == Transform.NumberOf.Matrix.LabelsNode && tail[1] == 1)
            {
                if (tail[2] == 1)
                {
                    return GetSignalLabelParameterOrNull(node.Matrix.GetTarget(tail[3]));
                }
                if (tail[2] == 2)
                {
                    return GetSignalLabelParameterOrNull(node.Matrix.GetSource(tail[3]));
                }
            }
            else if (tail.Count == 4 && tail[0] == Transform.NumberOf.Matrix.ParametersNode)
            {
                if (tail[1] == 1)
                {
                    return GetParameterOrNull(node.Matrix.GetTarget(tail[2]), tail[3]);
                }
                if (tail[1] == 2)
                {
                    return GetParameterOrNull(node.Matrix.GetSource(tail[2]), tail[3]);
                }
            }
            else if (tail.Count == 5 && tail[0] == Transform.NumberOf.Matrix.ParametersNode && tail[1] == 3)
            {
                // For connections, tail[2] is the target and tail[3] the source. GetConnection
                // takes the source first, as in GetDirectory. For example, [ParametersNode, 3, 5,
                // 7, 2] is parameter 2 of the connection between target 5 and source 7.
                return GetParameterOrNull(node.Matrix.GetConnection(tail[3], tail[2]), tail[4]);
            }
            return null;
        }

        private static IParameter GetSignalLabelParameterOrNull(Signal signal)
        {
            if (signal == null)
            {
                // Invalid argument.
                return null;
            }

            return signal.Label;
        }

        private static IParameter GetParameterOrNull(Signal signal, Int32 number)
        {
            if (signal == null)
            {
                // Invalid argument.
                return null;
            }

            // Parameters are matched by the last element of their identifier. FirstOrDefault gives
            // null when no parameter has that number.
            return signal.Parameters.FirstOrDefault(parameter => parameter.Identifier.Number == number);
        }

        private static IParameter GetParameterOrNull(Connection connection, Int32 number)
        {
            if (connection == null)
            {
                // Invalid argument.
                return null;
            }

            return connection.Parameters.FirstOrDefault(parameter => parameter.Identifier.Number == number);
        }
    }
}
