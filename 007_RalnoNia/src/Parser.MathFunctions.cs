/*
 * Type-checks the style sheet's built-in math functions and folds their results at parse time when
 * the arguments are constant. TryParseMathFunction inspects already-parsed arguments in a span,
 * logs a type mismatch and returns false when they don't fit, and otherwise reports the function's
 * result type. The fold helpers take that result type, or the function type for the color
 * variants, and compute a constant from the first three arguments. Both fold helpers read args[0],
 * args[1] and args[2] without checking the span length, so callers must pass at least three
 * arguments.
 */
using System.Numerics;
using RalnoNia;
using RalnoNia.Debugging;
using RalnoNia.ImGui;

namespace RalnoNia;

public partial struct StyleSheet : IDisposable
{
    public static partial class Parser
    {
        /// <summary>
        /// Works only on argument types; no values are read. outputType is set to Float before
        /// anything else, so it holds Float on every failure path and for cos, sin, max and min.
        /// The lerp cases index args[0] to args[2] directly and ignore numArgs, so the span must
        /// already hold three entries. Every error is logged at the next semantic token rather than
        /// at the offending argument's span.
        /// </summary>
        internal static bool TryParseMathFunction(
            ref Reader reader,
            string identifier,
            ExpressionNode.Data_MathFunction.MathFunctionType functionType,
            Span<ValueExpressionParsingResult> args,
            int numArgs,
            out StyleVariableDataType outputType)
        {
            // Float is the default result type, so max(1, 2) is typed Float even though both
            // arguments are Int.
            outputType = StyleVariableDataType.Float;
            switch (functionType)
            {
            case ExpressionNode.Data_MathFunction.MathFunctionType.Cos:
            case ExpressionNode.Data_MathFunction.MathFunctionType.Sin:
            case ExpressionNode.Data_MathFunction.MathFunctionType.Max:
            case ExpressionNode.Data_MathFunction.MathFunctionType.Min:
                // Only the first numArgs entries are checked, and the loop stops at the first
                // argument that is not Int or Float, so only one mismatch is reported per call.
                for (int i = 0; i < numArgs; ++i)
                {
                    StyleVariableDataType argType = args[i].GetExprType();
                    if (!IsNumericScalarType(argType))
                    {
                        reader.LogErrorForNextSemanticToken(
                            $"Function '{identifier}' type mismatch",
                            $"Expected a float or int value but got a '{argType}'.");
                        return false;
                    }
                }
                return true;
            // Result type rules for plain lerp: two Int endpoints give Int; any other mix of Int
            // and Float gives Float; two endpoints of the same vector or color type give that
            // type. For example, lerp(1, 2.5, t) is Float and lerp(vec2, vec3, t) fails.
            case ExpressionNode.Data_MathFunction.MathFunctionType.Lerp:
            {
                StyleVariableDataType endpointOne = args[0].GetExprType();
                StyleVariableDataType endpointTwo = args[1].GetExprType();
                StyleVariableDataType amountType = args[2].GetExprType();
                // The amount is checked before the endpoints, so a non-scalar amount is reported
                // even when the endpoints would be valid.
                if (!IsNumericScalarType(amountType))
                {
                    reader.LogErrorForNextSemanticToken(
                        $"Function '{identifier}' type mismatch",
                        $"Expected the interpolation amount to be a float or int value but got a '{amountType}'.");
                    return false;
                }
                // Int with Int must be tested before the general numeric case below, which would
                // otherwise type it as Float.
                if (endpointOne == StyleVariableDataType.Int &&
                    endpointTwo == StyleVariableDataType.Int)
                {
                    outputType = StyleVariableDataType.Int;
                    return true;
                }
                if (IsNumericScalarType(endpointOne) && IsNumericScalarType(endpointTwo))
                {
                    outputType = StyleVariableDataType.Float;
                    return true;
                }
                // Exact type equality is required, so a vector endpoint cannot be paired with a
                // scalar, and Vector4 cannot be paired with Color.
                if (endpointOne == endpointTwo &&
                    (endpointOne == StyleVariableDataType.Vector2 ||
                     endpointOne == StyleVariableDataType.Vector3 ||
                     endpointOne == StyleVariableDataType.Vector4 ||
                     endpointOne == StyleVariableDataType.Color))
                {
                    outputType = endpointOne;
                    return true;
                }
                reader.LogErrorForNextSemanticToken(
                    $"Function '{identifier}' type mismatch",
                    $"Expected matching int, float, vector2, vector3, vector4, or color endpoints but got '{endpointOne}' and '{endpointTwo}'.");
                return false;
            }
            // The color-space variants accept only Color endpoints, unlike plain lerp. Endpoints
            // are checked before the amount, so bad endpoints are reported first.
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorRgb:
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorHsv:
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorHsl:
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorHcl:
            {
                StyleVariableDataType first = args[0].GetExprType();
                StyleVariableDataType second = args[1].GetExprType();
                StyleVariableDataType amountType = args[2].GetExprType();
                if (first != StyleVariableDataType.Color || second != StyleVariableDataType.Color)
                {
                    reader.LogErrorForNextSemanticToken(
                        $"Function '{identifier}' type mismatch",
                        $"Expected color endpoints but got '{first}' and '{second}'.");
                    return false;
                }
                if (!IsNumericScalarType(amountType))
                {
                    reader.LogErrorForNextSemanticToken(
                        $"Function '{identifier}' type mismatch",
                        $"Expected the interpolation amount to be a float or int value but got a '{amountType}'.");
                    return false;
                }
                // The result is always Color here; an Int amount is allowed and is converted when
                // the function is folded.
                outputType = StyleVariableDataType.Color;
                return true;
            }
            // Any other function type reaches NotImplemented and is treated as a failed type
            // check.
            default:
                PgDebug.NotImplemented(functionType.ToString());
                return false;
            }
        }

        /// <summary>
        /// Only Float and Int count as numeric scalars; every other type, such as Pixels or
        /// Percent, is rejected by the checks above.
        /// </summary>
        internal static bool IsNumericScalarType(StyleVariableDataType type)
        {
            return type == StyleVariableDataType.Float || type == StyleVariableDataType.Int;
        }

        /// <summary>
        /// Folds a lerp of args[0] and args[1] by args[2]. The branch is chosen by outputType, so
        /// the caller must pass the type chosen by TryParseMathFunction: Int reads the Int fields,
        /// Float converts both endpoints through AsConstantFloat, and the vector and color types
        /// read their own typed fields. That is valid because the type check only allows those
        /// types when both endpoints share them.
        /// </summary>
        internal static ValueExpressionParsingResult ConstantFoldMathFunction(
            Span<ValueExpressionParsingResult> args,
            StyleVariableDataType outputType)
        {
            // AsConstantFloat lets an Int amount fold the same way as a Float amount.
            float amount = args[2].AsConstantFloat();
            ValueExpressionParsingResult result = new()
            {
                IsConstant = true,
                ConstantType = outputType,
            };

            switch (outputType)
            {
            case StyleVariableDataType.Int:
                result.ConstantData.Int = PgMath.Lerp(args[0].ConstantData.Int, args[1].ConstantData.Int, amount);
                break;
            case StyleVariableDataType.Float:
                // Endpoints are converted rather than read from the Float field, because a Float
                // result can come from one Int endpoint and one Float endpoint.
                result.ConstantData.Float = PgMath.Lerp(args[0].AsConstantFloat(), args[1].AsConstantFloat(), amount);
                break;
            case StyleVariableDataType.Vector2:
                // Vector2.Lerp works per component; for example, (0, 0) and (10, 20) at 0.5 give
                // (5, 10).
                result.ConstantData.Vector2 = Vector2.Lerp(args[0].ConstantData.Vector2, args[1].ConstantData.Vector2, amount);
                break;
            case StyleVariableDataType.Vector3:
                result.ConstantData.Vector3 = Vector3.Lerp(args[0].ConstantData.Vector3, args[1].ConstantData.Vector3, amount);
                break;
            case StyleVariableDataType.Vector4:
                result.ConstantData.Vector4 = Vector4.Lerp(args[0].ConstantData.Vector4, args[1].ConstantData.Vector4, amount);
                break;
            case StyleVariableDataType.Color:
                result.ConstantData.Color = PgColor.Lerp(args[0].ConstantData.Color, args[1].ConstantData.Color, amount);
                break;
            // An unsupported output type still returns a constant tagged with that type, with its
            // data left at the default.
            default:
                PgDebug.NotImplemented(outputType.ToString());
                break;
            }

            return result;
        }

        /// <summary>
        /// Folds the color-space lerp variants. Endpoints are read straight from the Color fields,
        /// which is valid after TryParseMathFunction has required both of them to be Color. The
        /// amount may be Int or Float. RGB uses the same PgColor.Lerp as plain lerp on colors,
        /// while the other three variants delegate to the matching PgColor interpolation.
        /// </summary>
        internal static ValueExpressionParsingResult ConstantFoldColorMathFunction(
            ExpressionNode.Data_MathFunction.MathFunctionType functionType,
            Span<ValueExpressionParsingResult> args)
        {
            PgColor first = args[0].ConstantData.Color;
            PgColor second = args[1].ConstantData.Color;
            float amount = args[2].AsConstantFloat();
            PgColor result;
            switch (functionType)
            {
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorRgb:
                result = PgColor.Lerp(first, second, amount);
                break;
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorHsv:
                result = PgColor.InterpolateHsv(first, second, amount);
                break;
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorHsl:
                result = PgColor.InterpolateHsl(first, second, amount);
                break;
            case ExpressionNode.Data_MathFunction.MathFunctionType.LerpColorHcl:
                result = PgColor.InterpolateHcl(first, second, amount);
                break;
            // An unknown function type folds to a default color, still tagged as a constant Color.
            default:
                PgDebug.NotImplemented(functionType.ToString());
                result = default;
                break;
            }

            return new ValueExpressionParsingResult
            {
                IsConstant = true,
                ConstantType = StyleVariableDataType.Color,
                ConstantData = new ExpressionNode.Data_Constant
                {
                    Color = result,
                },
            };
        }
    }
}
