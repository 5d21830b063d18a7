/*
 * Parses the shape and value expressions of the style sheet language into node structures
 * allocated from reader.ScratchArena. Shape expressions use precedence climbing. A left shape is
 * combined with a right operand through '+', '-' or '*', and primaries are parenthesised
 * expressions, constructor calls such as circle(...), references to named shapes, or '@' macros.
 * Constant arguments are written straight into the shape data. Non-constant ones go into the
 * ShapeBuilder as ShapeExpressionInfo entries that pair an expression with a shape and a data
 * offset. Value expressions try an ordered list of primary parsers, then postfix member access by
 * method or swizzle.
 */
using RalnoNia.Debugging;
using RalnoNia.Helpers;
using RalnoNia.Internal;
using RalnoNia.Math;
using RalnoNia.Memory;
using RalnoNia.Memory.Collections;
using RalnoNia.Serialization;
using RalnoNia.Text;
using System.Buffers;
using System.Collections.Frozen;
using System.Drawing;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using ValueType = RalnoNia.Internal.ValueType;

namespace RalnoNia;

public unsafe partial struct StyleSheet : IDisposable
{
    public static partial class Parser
    {
        /// <summary>
        /// Tries to consume one binary operator after an already parsed left shape and puts the
        /// combined node in value. '+' and '-' have precedence 1 and '*' has precedence 2. The
        /// right operand is parsed with the operator's own precedence as its minimum, so a tighter
        /// operator on the right binds first. In a + b * c, the right side of '+' is parsed with
        /// minimum 1, sees '*' at 2 and takes b * c. In a * b + c, the right side of '*' stops at
        /// '+'. Returns false with value null when no operator applies here.
        /// </summary>
        static bool ParseShapeExpressionBinary_Impl(ref Reader reader, ref ShapeBuilder builder, int minPrecedence, SdShapeData* left, out SdShapeData* value)
        {
            // Moves to the next meaningful token so that Current is the candidate operator
            // character.
            reader.SkipToNextSemanticTokenOrFileEnd();

            var opChar = reader.Current;

            int precedence;
            switch (opChar)
            {
            case '+':
            case '-':
                precedence = 1;
                break;
            case '*':
                precedence = 2;
                break;
            // Any other character ends the binary chain without being consumed, so the caller
            // still sees it.
            default:
                value = null;
                return false;
            }

            // An operator that binds no tighter than the current level is left for an outer call.
            // Equal precedence stops too, so in a - b - c the right side of the first '-' ends
            // after b instead of taking '- c' with it.
            if (precedence <= minPrecedence)
            {
                value = null;
                return false;
            }
            reader.Advance(1); // Skip '+', '-' or '*' operator.
            reader.SkipToNextSemanticTokenOrFileEnd();

            // Start of the right operand, used as the start of the error range when the operand's
            // type is rejected.
            var posAtOperand = reader.Pos;

            switch (opChar)
            {
            // With a shape on the right, '+' builds a Union. With an Int or Float it builds
            // Expand, so box + 2 grows box by 2. With a Vector2 it builds Move by that offset.
            case '+':
                {
                    // First try to parse a shape on the right-hand side, which always takes priority. We won't have any clashes, since shapes always start with a lowercase letter.
                    SdShapeData* right;
                    if (ParseShapeExpression(ref reader, ref builder, out right, precedence))
                    {
                        // Zeroed allocation, so the fields that this shape kind does not set start
                        // at zero.
                        value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                        value->ShapeType = SdfShapeType.Union;
                        value->UnionData.A = left;
                        value->UnionData.B = right;
                    }
                    else if (ParseValueExpression(ref reader, out var rightValueResult, precedence))
                    {
                        var type = rightValueResult.GetExprType();

                        switch (type)
                        {
                        case StyleVariableDataType.Float:
                        case StyleVariableDataType.Int:
                            {
                                value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                                value->ShapeType = SdfShapeType.Expand;
                                value->ExpandData.Shape = left;
                                // A constant amount is folded at parse time and stored as a float
                                // through AsConstantFloat, so an Int literal also lands in the
                                // float field.
                                if (rightValueResult.IsConstant)
                                {
                                    value->ExpandData.Amount = rightValueResult.AsConstantFloat();
                                }
                                else
                                {
                                    // A non-constant amount leaves the field at 0. The expression
                                    // node is instead handed to builder together with this shape
                                    // and data offset 0.
                                    value->ExpandData.Amount = 0;
                                    builder.AddExpression(reader.ScratchArena.PushStruct(new ShapeExpressionInfo { Shape = value, ShapeDataOffset = 0, Expr = rightValueResult.Node }));
                                }
                            }
                            break;
                        case StyleVariableDataType.Vector2:
                            {
                                value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                                value->ShapeType = SdfShapeType.Move;
                                value->MoveData.Shape = left;
                                if (rightValueResult.IsConstant)
                                {
                                    value->MoveData.Offset = rightValueResult.ConstantData.Vector2;
                                }
                                else
                                {
                                    value->MoveData.Offset = Vector2.Zero;
                                    builder.AddExpression(reader.ScratchArena.PushStruct(new ShapeExpressionInfo { Shape = value, ShapeDataOffset = 0, Expr = rightValueResult.Node }));
                                }
                            }
                            break;
                        default:
                            // The error range runs from posAtOperand to the current position, so
                            // it covers the whole rejected operand.
                            reader.LogErrorAtPositionFromTo($"You cannot put expressions of type '{type}' on the right-hand side of the '+' operator.", posAtOperand, reader.Pos);
                            value = null;
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when the text after '+' parses as neither a shape nor a value.
                        reader.LogErrorForNextSemanticToken("Expected shape or value expression after '+'.");
                        value = null;
                        return false;
                    }
                }
                break;
            // '-' mirrors '+'. Two shapes give Subtract, which reuses the UnionData A and B
            // fields. A number expands by its negation, so box - 2 gives Expand with Amount -2. A
            // Vector2 moves by the negated offset.
            case '-':
                {
                    // First try to parse a shape on the right-hand side, which always takes priority. We won't have any clashes, since shapes always start with a lowercase letter.
                    SdShapeData* right;
                    if (ParseShapeExpression(ref reader, ref builder, out right, precedence))
                    {
                        value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                        value->ShapeType = SdfShapeType.Subtract;
                        value->UnionData.A = left;
                        value->UnionData.B = right;
                    }
                    else if (ParseValueExpression(ref reader, out var rightValueResult, precedence))
                    {
                        var type = rightValueResult.GetExprType();
                        switch (type)
                        {
                        case StyleVariableDataType.Float:
                        case StyleVariableDataType.Int:
                            {
                                value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                                value->ShapeType = SdfShapeType.Expand;
                                value->ExpandData.Shape = left;
                                if (rightValueResult.IsConstant)
                                {
                                    // A constant is negated at parse time, so 3 is stored as -3.
                                    value->ExpandData.Amount = -rightValueResult.AsConstantFloat();
                                }
                                else
                                {
                                    // A non-constant amount is wrapped in a Negate UnaryOp node
                                    // that carries the operand's ValueType. The wrapper, not the
                                    // raw operand, is registered, so the registered expression
                                    // stands for the negated amount.
                                    var negatedExpr = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
                                    negatedExpr->NodeType = ExpressionType.UnaryOp;
                                    negatedExpr->ValueType = rightValueResult.Node->ValueType;
                                    negatedExpr->UnaryOp.Op = UnaryOp.Negate;
                                    negatedExpr->UnaryOp.Operand = rightValueResult.Node;

                                    value->ExpandData.Amount = 0;
                                    builder.AddExpression(reader.ScratchArena.PushStruct(new ShapeExpressionInfo { Shape = value, ShapeDataOffset = 0, Expr = negatedExpr }));
                                }
                                // This case returns true directly instead of breaking to the
                                // shared return at the end; the result is the same.
                                return true;
                            }
                        case StyleVariableDataType.Vector2:
                            {
                                value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                                value->ShapeType = SdfShapeType.Move;
                                value->MoveData.Shape = left;
                                if (rightValueResult.IsConstant)
                                {
                                    // Unary minus on a Vector2 negates both components, so (3, -1)
                                    // becomes (-3, 1).
                                    value->MoveData.Offset = -rightValueResult.ConstantData.Vector2;
                                }
                                else
                                {
                                    var negatedExpr = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
                                    negatedExpr->NodeType = ExpressionType.UnaryOp;
                                    negatedExpr->ValueType = rightValueResult.Node->ValueType;
                                    negatedExpr->UnaryOp.Op = UnaryOp.Negate;
                                    negatedExpr->UnaryOp.Operand = rightValueResult.Node;


                                    value->MoveData.Offset = Vector2.Zero;
                                    builder.AddExpression(reader.ScratchArena.PushStruct(new ShapeExpressionInfo { Shape = value, ShapeDataOffset = 0, Expr = negatedExpr }));
                                }
                            }
                            break;
                        default:
                            reader.LogErrorAtPositionFromTo($"You cannot put expressions of type '{type}' on the right-hand side of the '-' operator.", posAtOperand, reader.Pos);
                            value = null;
                            return false;
                        }
                    }
                    else
                    {
                        reader.LogErrorForNextSemanticToken("Expected shape or value expression after '-'.");
                        value = null;
                        return false;
                    }
                }
                break;
            // '*' only intersects two shapes. No value parse is tried on the right, so a number
            // after '*' leads to the error below.
            case '*':
                {
                    // First try to parse a shape on the right-hand side, which always takes priority. We won't have any clashes, since shapes always start with a lowercase letter.
                    SdShapeData* right;
                    if (ParseShapeExpression(ref reader, ref builder, out right, precedence))
                    {
                        value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                        value->ShapeType = SdfShapeType.Intersect;
                        value->UnionData.A = left;
                        value->UnionData.B = right;
                    }
                    else
                    {
                        reader.LogErrorForNextSemanticToken("Expected shape expression after '*'.");
                        value = null;
                        return false;
                    }
                }
                break;
            default:
                // The first switch already returned for every other character, so only '+', '-'
                // and '*' reach this switch.
                PgDebug.NotImplemented($"Binary operator '{opChar}'");
                value = null;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses a parenthesised shape expression. The inner expression starts from minimum
        /// precedence 0, so any operator inside binds. If the inner parse fails, the reader is
        /// rewound to before '(' so another primary parser can try the same text.
        /// </summary>
        static bool ParseShapeExpressionPrimary_Paren(ref Reader reader, ref ShapeBuilder builder, out SdShapeData* value)
        {
            var pos = reader.Pos;
            if (reader.EatSemantic('('))
            {
                if (!ParseShapeExpression(ref reader, ref builder, out value, 0))
                {
                    reader.SetPos(pos);
                    return false;
                }
                if (!reader.ExpectSemantic(')'))
                {
                    return false;
                }
                return true;
            }

            value = null;
            return false;
        }
        /// <summary>
        /// Parses the argument list of a shape constructor and picks the first entry in
        /// signatures.Signatures whose parameter count and types match. It then writes constant
        /// arguments into the new shape's data at each parameter's DataOffset and registers
        /// non-constant ones with builder at the same offset.
        /// </summary>
        static bool ParseShapeExpressionPrimary_ConstructorInvoke(ref Reader reader, ref ShapeBuilder builder, in SignatureSet signatures, SdfShapeType type, ReadOnlySpan<char> shapeType, out SdShapeData* value)
        {
            reader.SkipToNextSemanticTokenOrFileEnd();

            var startPos = reader.Pos;
            if (!reader.EatSemantic('('))
            {
                reader.LogErrorForNextSemanticToken("Expected opening '('.");
                value = null;
                return false;
            }

            // The stack buffer is sized to the largest signature. The overflow check after each
            // comma keeps paramCount inside it.
            var parameters = stackalloc ParsedShapeParameter[signatures.MaxParameters];
            var paramCount = 0;
            value = null;
            while (true)
            {
                reader.SkipToNextSemanticTokenOrFileEnd();
                var posAtParam = reader.Pos;
                // A shape argument is only attempted when some signature accepts a shape.
                // Otherwise the argument goes straight to the value parse.
                if (signatures.HasShapes && ParseShapeExpression(ref reader, ref builder, out parameters[paramCount].Node, 0))
                {
                    // Nothing to do for shape parameters, it worked!
                    parameters[paramCount].Type = ParameterType.Shape;
                }
                else if (ParseValueExpression(ref reader, out parameters[paramCount].Value, 0, true))
                {
                    // Constant value.
                    var valueType = parameters[paramCount].Value.GetExprType();
                    // Int is classed as Float, so an integer literal matches a float parameter
                    // slot.
                    switch (valueType)
                    {
                    case StyleVariableDataType.Float:
                    case StyleVariableDataType.Int:
                        parameters[paramCount].Type = ParameterType.Float;
                        break;
                    case StyleVariableDataType.Vector2:
                        parameters[paramCount].Type = ParameterType.Vector2;
                        break;
                    case StyleVariableDataType.Vector3:
                        parameters[paramCount].Type = ParameterType.Vector3;
                        break;
                    case StyleVariableDataType.Vector4:
                        parameters[paramCount].Type = ParameterType.Vector4;
                        break;
                    default:
                        reader.LogErrorAtPositionFromTo($"Invalid type '{valueType}' for shape parameter", "Allowed types are: Float, Int, Vector2, Vector3 and Vector4.", posAtParam, reader.Pos);
                        value = null;
                        return false;
                    }
                }
                else
                {
                    reader.LogErrorForNextSemanticToken("Expected shape parameter expression.");
                    value = null;
                    return false;
                }

                paramCount++;

                // A missing comma ends the argument list; the closing ')' is expected only after a
                // signature matches.
                if (!reader.EatSemantic(','))
                {
                    break;
                }

                // The check runs after a comma but before the next argument is parsed. With
                // MaxParameters 3, circle(1, 2, 3, 4) stops at the third comma with paramCount 3,
                // so the error reports "3+" and no fourth entry is written into the three-slot
                // buffer. The reader skips to the matching ')' so parsing can resume after the
                // call.
                if (paramCount >= signatures.MaxParameters)
                {
                    reader.SkipToSemanticScopeEnd('(', ')');
                    reader.ExpectSemantic(')');
                    reader.LogErrorAtPositionFromTo($"Too many parameters given ({paramCount}+)", $"No constructor signature for shape '{shapeType}' has that many parameters (max is {signatures.MaxParameters}).", startPos, reader.Pos);
                    value = null;
                    return false;
                }
            }

            // Signatures are checked in declaration order and the first match wins, so an earlier
            // signature takes priority over a later compatible one.
            for (var sigIndex = 0; sigIndex < signatures.Signatures.Length; sigIndex++)
            {
                ref var sig = ref signatures.Signatures[sigIndex];

                if (sig.Parameters.Length != paramCount)
                {
                    // Try the next signature.
                    continue;
                }

                // Check if the signature matches.
                var matches = true;
                for (var i = 0; i < paramCount; i++)
                {
                    if (parameters[i].Type == sig.Parameters[i].Type)
                        continue;
                    // A Float argument is also accepted for a Vector4 slot. It is broadcast to all
                    // four components further down.
                    if (sig.Parameters[i].Type == ParameterType.Vector4 && parameters[i].Type == ParameterType.Float)
                        continue;

                    matches = false;
                    break;
                }

                if (!matches)
                {
                    // Try the next signature.
                    continue;
                }

                // Parameter offsets are measured from byte 4 of the shape, where the existing
                // comment places the start of the parameter data; the same DataOffset is used for
                // constant writes and for registered expressions.
                value = reader.ScratchArena.PushStructZeroed<SdShapeData>();
                value->ShapeType = type;
                // Shape parameter data starts right after the shape type.
                var data = (byte*)value + 4;
                for (var i = 0; i < paramCount; i++)
                {
                    // A shape argument stores its node pointer directly into the pointer-sized
                    // slot at the parameter's offset.
                    if (parameters[i].Type == ParameterType.Shape)
                    {
                        *(SdShapeData**)(data + sig.Parameters[i].DataOffset) = parameters[i].Node;
                    }
                    else
                    {
                        // Each continue inside this switch moves on to the next parameter of the
                        // enclosing for loop. Constant arguments therefore never reach the
                        // expression registration below.
                        if (parameters[i].Value.IsConstant)
                        {
                            var dest = data + sig.Parameters[i].DataOffset;
                            switch (parameters[i].Type)
                            {
                            case ParameterType.Float:
                                // Broadcast of a constant float into a Vector4 slot: 0.5 is stored
                                // as (0.5, 0.5, 0.5, 0.5).
                                if (sig.Parameters[i].Type == ParameterType.Vector4)
                                {
                                    *(Vector4*)dest = new Vector4(parameters[i].Value.AsConstantFloat());
                                    continue;
                                }
                                *(float*)dest = parameters[i].Value.AsConstantFloat();
                                continue;
                            case ParameterType.Vector2:
                                *(Vector2*)dest = parameters[i].Value.ConstantData.Vector2;
                                continue;
                            case ParameterType.Vector3:
                                *(Vector3*)dest = parameters[i].Value.ConstantData.Vector3;
                                continue;
                            case ParameterType.Vector4:
                                *(Vector4*)dest = parameters[i].Value.ConstantData.Vector4;
                                continue;
                            default:
                                // Argument parsing only assigns Shape, Float, Vector2, Vector3 or
                                // Vector4. Shape is handled above and the rest are listed here, so
                                // this branch is hit only if a new parameter type is assigned
                                // during argument parsing.
                                PgDebug.NotImplemented($"Parameter type: {parameters[i].Type}");
                                value = null;
                                return false;
                            }
                        }

                        ExpressionNode* expr;
                        // A non-constant float headed for a Vector4 slot is wrapped in a
                        // MakeVec4FromSingleFloat node typed Vector4. The registered expression
                        // then has the width of the slot.
                        if (parameters[i].Type == ParameterType.Float && sig.Parameters[i].Type == ParameterType.Vector4)
                        {
                            expr = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
                            expr->NodeType = ExpressionType.MakeVec4FromSingleFloat;
                            expr->ValueType = StyleVariableDataType.Vector4;
                            expr->MakeVecFromSingleFloat.Value = parameters[i].Value.Node;
                        }
                        else
                        {
                            expr = parameters[i].Value.Node;
                        }
                        // The expression is tied to this parameter's DataOffset, the same place a
                        // constant of this parameter would have been written.
                        builder.AddExpression(reader.ScratchArena.PushStruct(new ShapeExpressionInfo { Shape = value, ShapeDataOffset = sig.Parameters[i].DataOffset, Expr = expr }));
                    }
                }
                // Consumes the ')' that follows the last argument.
                reader.ExpectSemantic(')');
                return true;
            }

            // The error spans from the opening '(' to the current position, which covers every
            // argument that was read.
            reader.LogErrorAtPositionFromTo($"No matching signature found for shape.", startPos, reader.Pos);
            value = null;
            return false;
        }
        /// <summary>
        /// Maps an identifier to a shape constructor. It switches on length, then on the first
        /// character, and only then does a full comparison, so most names are rejected after one or
        /// two checks. For example, "rect" has length 4 and starts with 'r', then is compared with
        /// "rect" and uses Shape_RectangleSignatures.
        /// </summary>
        static bool ParseShapeExpressionPrimary_ConstructorInvokeOrIdentifier(ref Reader reader, ref ShapeBuilder builder, out SdShapeData* value)
        {
            var pos = reader.Pos;
            if (reader.TryReadIdentifierSemantic(out var shapeType))
            {
                switch (shapeType.Length)
                {
                case 6:
                    switch (shapeType[0])
                    {
                    case 'c':
                        if (shapeType.SequenceEqual("circle"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_CircleSignatures, SdfShapeType.Circle, shapeType, out value);
                        break;
                    case 'e':
                        if (shapeType.SequenceEqual("expand"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_ExpandSignatures, SdfShapeType.Expand, shapeType, out value);
                        break;
                    case 'r':
                        if (shapeType.SequenceEqual("rotate"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_RotateSignatures, SdfShapeType.Rotate, shapeType, out value);
                        break;
                    }
                    break;
                case 4:
                    switch (shapeType[0])
                    {
                    case 'm':
                        if (shapeType.SequenceEqual("move"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_MoveSignatures, SdfShapeType.Move, shapeType, out value);
                        break;
                    case 'r':
                        if (shapeType.SequenceEqual("rect"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_RectangleSignatures, SdfShapeType.Rectangle, shapeType, out value);
                        break;
                    }
                    break;
                case 11:
                    switch (shapeType[0])
                    {
                    case 'r':
                        if (shapeType.SequenceEqual("roundedRect"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_RectangleRoundedSignatures, SdfShapeType.RectangleRounded, shapeType, out value);
                        break;
                    case 'u':
                        if (shapeType.SequenceEqual("unionSmooth"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_UnionSmoothSignatures, SdfShapeType.UnionSmooth, shapeType, out value);
                        break;
                    }
                    break;
                case 3:
                    switch (shapeType[0])
                    {
                    case 'a':
                        if (shapeType.SequenceEqual("arc"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_ArcSignatures, SdfShapeType.Arc, shapeType, out value);
                        break;
                    case 'p':
                        if (shapeType.SequenceEqual("pie"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_PieSignatures, SdfShapeType.Pie, shapeType, out value);
                        break;
                    case 'm':
                        if (shapeType.SequenceEqual("mix"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_MixSignatures, SdfShapeType.Mix, shapeType, out value);
                        break;
                    }
                    break;
                case 8:
                    switch (shapeType[0])
                    {
                    case 't':
                        if (shapeType.SequenceEqual("triangle"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_TriangleSignatures, SdfShapeType.Triangle, shapeType, out value);
                        break;
                    case 's':
                        if (shapeType.SequenceEqual("subtract"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_SubtractSignatures, SdfShapeType.Subtract, shapeType, out value);
                        break;
                    }
                    break;
                case 5:
                    switch (shapeType[0])
                    {
                    case 'u':
                        if (shapeType.SequenceEqual("union"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_UnionSignatures, SdfShapeType.Union, shapeType, out value);
                        break;
                    case 'm':
                        // moveX and moveY share length and first letter, so both comparisons run.
                        // Both build a Move shape and differ only in the signature set used for
                        // their arguments.
                        if (shapeType.SequenceEqual("moveX"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_MoveXSignatures, SdfShapeType.Move, shapeType, out value);
                        if (shapeType.SequenceEqual("moveY"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_MoveYSignatures, SdfShapeType.Move, shapeType, out value);
                        break;
                    case 'o':
                        if (shapeType.SequenceEqual("onion"))
                            return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_OnionSignatures, SdfShapeType.Onion, shapeType, out value);
                        break;
                    }
                    break;
                case 9:
                    if (shapeType.SequenceEqual("intersect"))
                        return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_IntersectSignatures, SdfShapeType.Intersect, shapeType, out value);
                    break;
                case 7:
                    if (shapeType.SequenceEqual("inverse"))
                        return ParseShapeExpressionPrimary_ConstructorInvoke(ref reader, ref builder, in Shape_InverseSignatures, SdfShapeType.Inverse, shapeType, out value);
                    break;
                }
            }
            // For a name that is no constructor, or when no identifier was read, the reader is
            // restored so another primary parser, such as the reference parser, can read the same
            // identifier.
            reader.SetPos(pos);
            value = null;
            return false;
        }
        /// <summary>
        /// Resolves an identifier to a named shape visible in the current modifier or style. value
        /// is the result of CopyShapeData on that shape's RootShape, allocated in the scratch
        /// arena.
        /// </summary>
        static bool ParseShapeExpressionPrimary_Reference(ref Reader reader, ref ShapeBuilder builder, out SdShapeData* value)
        {
            reader.SkipToNextSemanticTokenOrFileEnd();

            var startPos = reader.Pos;
            if (reader.TryReadIdentifierSemantic(out var shapeType))
            {
                var shape = reader.FindShape_InCurrentModifierOrStyle(shapeType);

                if (shape != null)
                {
                    value = shape->RootShape->CopyShapeData(reader.ScratchArena);

                    // This shape may have an initializer expression attached to it. This is known at compile time, and we can just create a copy with the correct ContextIds.
                    if (shape->Program.Ptr != null)
                    {
                        // A shape with a program gets a copy of it, made with
                        // reader.AllocationContext, registered with builder as ProgramToCopy
                        // against the new shape data. The entry has no Expr, unlike the entries
                        // made by the operator and constructor parsers.
                        var info = reader.ScratchArena.PushStructZeroed<ShapeExpressionInfo>();
                        info->ProgramToCopy = shape->Program.CreateCopy(reader.AllocationContext);
                        info->Shape = value;
                        builder.AddExpression(info);
                    }

                    return true;
                }

                // An unknown name rewinds the reader so the identifier is not consumed.
                reader.SetPos(startPos);
            }
            value = null;
            return false;
        }
        static bool ParseShapeExpressionPrimary_Macro(ref Reader reader, ref ShapeBuilder builder, out SdShapeData* value)
        {
            var pos = reader.Pos;
            if (reader.EatSemantic('@') && reader.TryReadIdentifier(out var macroName))
            {
                var macros = reader.StyleSheet.DataPtr->ShapeMacros;

                var macro = macros.FindMacro(macroName);
                // An unknown macro is reported and the rest of the statement is skipped. The
                // method then returns false without rewinding, unlike the case where no '@'
                // reference is present.
                if (macro == null)
                {
                    reader.LogErrorAtPositionFromTo($"Unknown shape macro '{macroName}'", "This macro has not been declared in the current scope.", pos, reader.Pos);
                    reader.SkipToEndOfCurrentStatement();
                    value = null;
                    return false;
                }

                // Stops self-expansion: if macro A expands to text containing @A, the nested
                // reference finds A already on the stack and fails here instead of expanding
                // again.
                if (reader.IsInMacro(macro))
                {
                    reader.LogErrorAtPositionFromTo($"Macro recursion detected for '{macroName}'", $"This macro is already in the middle of expanding. The macro expansion stack is currently '{reader.GetMacroStackString().AsSpan()}'.", pos, reader.Pos);
                    reader.SkipToEndOfCurrentStatement();
                    value = null;
                    return false;
                }

                // The macro is pushed before its arguments are read and expanded, so any nested
                // reference to it is caught by the check above. The finally block pops it on every
                // exit, including the failure returns inside.
                reader.CurrentMacroStack.Add(macro);
                try
                {
                    View<View<char>> parameters;
                    if (!macro->ReadMacroReferenceParametersIfAny(ref reader, pos, out parameters))
                    {
                        reader.SkipToEndOfCurrentStatement();
                        value = null;
                        return false;
                    }

                    // forkReader reads only the expanded macro text, and the shape parsed from it
                    // becomes this primary's value.
                    var forkReader = macro->BuildMacroTextAndMakeReader(ref reader, parameters);

                    if (!ParseShapeExpression(ref forkReader, ref builder, out value, 0))
                    {
                        // The error is logged on the original reader at the range of the macro
                        // reference and includes the full expanded text.
                        reader.LogErrorAtPositionFromTo($"Shape macro '{macroName}' expansion failed", $"The macro expanded to the following text:\n\n{forkReader.Text}", pos, reader.Pos);
                        return false;
                    }
                    return true;
                }
                finally
                {
                    reader.CurrentMacroStack.RemoveLast();
                }
            }
            
            // Reached when '@' or the identifier after it is missing; the reader is rewound so
            // other parsers see the original text.
            reader.SetPos(pos);
            value = null;
            return false;
            
        }
        /// <summary>
        /// Tries primary value parsers in a fixed order and returns the first that succeeds, so
        /// earlier parsers take priority where several could accept the same text. Float is tried
        /// before Int. The keywords "fit", "fit-largest", "expand" and "ratio" share one parser,
        /// which is called with a different keyword and result type each time.
        /// </summary>
        static bool ParseValueExpressionPrimary(ref Reader reader, out ValueExpressionParsingResult value)
        {
            reader.SkipToNextSemanticTokenOrFileEnd();

            // Color.
            if (ParseValueExpressionPrimary_Color(ref reader, out value))
            {
                return true;
            }
            // Vector2.
            if (ParseValueExpressionPrimary_Vector2(ref reader, out value))
            {
                return true;
            }
            // Vector3.
            if (ParseValueExpressionPrimary_Vector3(ref reader, out value))
            {
                return true;
            }
            // Vector4.
            if (ParseValueExpressionPrimary_Vector4(ref reader, out value))
            {
                return true;
            }
            // Rectangle.
            if (ParseValueExpressionPrimary_Rectangle(ref reader, out value))
            {
                return true;
            }
            // Rounded rectangle.
            if (ParseValueExpressionPrimary_RoundedRectangle(ref reader, out value))
            {
                return true;
            }
            // RenderTarget.
            if (ParseValueExpressionPrimary_RenderTarget(ref reader, out value))
            {
                return true;
            }
            // Layout element.
            if (ParseValueExpressionPrimary_LayoutElement(ref reader, out value))
            {
                return true;
            }
            // Float.
            if (ParseValueExpressionPrimary_Float(ref reader, out value))
            {
                return true;
            }
            // Int.
            if (ParseValueExpressionPrimary_Int(ref reader, out value))
            {
                return true;
            }
            // FitContent.
            if (ParseValueExpressionPrimary_FitContent(ref reader, "fit", StyleVariableDataType.FitContent, out value))
            {
                return true;
            }
            // FitLargestContentElement.
            if (ParseValueExpressionPrimary_FitContent(ref reader, "fit-largest", StyleVariableDataType.FitLargestContentElement, out value))
            {
                return true;
            }
            // Expand.
            if (ParseValueExpressionPrimary_FitContent(ref reader, "expand", StyleVariableDataType.Expand, out value))
            {
                return true;
            }
            // Ratio.
            if (ParseValueExpressionPrimary_FitContent(ref reader, "ratio", StyleVariableDataType.Ratio, out value))
            {
                return true;
            }
            // Macro.
            if (ParseValueExpressionPrimary_Macro(ref reader, out value))
            {
                return true;
            }

            value = default;
            return false;
        }
        /// <summary>
        /// Applies a postfix operator to an already parsed value; only member access is tried, and
        /// its result is passed on unchanged.
        /// </summary>
        static bool ParseOperatorExpressionValue(ref Reader reader, in ValueExpressionParsingResult currentValue, out ValueExpressionParsingResult value)
        {
            if (ParseValueExpressionUnaryMemberAccess(ref reader, in currentValue, out value))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Method access is tried before swizzle. The swizzle parser begins by eating '.', so it
        /// needs the reader still at the '.' when the method attempt fails.
        /// </summary>
        static bool ParseValueExpressionUnaryMemberAccess(ref Reader reader, in ValueExpressionParsingResult currentValue, out ValueExpressionParsingResult value)
        {
            // Try methods first.
            if (ParseValueExpressionUnaryMemberAccess_Method(ref reader, in currentValue, out value))
            {
                return true;
            }
            if (ParseValueExpressionUnaryMemberAccess_Swizzle(ref reader, in currentValue, out value))
            {
                return true;
            }
            
            value = default;
            return false;
        }
        /// <summary>
        /// Parses '.components' after a value. Once the '.' is eaten, every failure logs an error
        /// and still returns true with an Error() value, so this rule counts as having handled the
        /// text.
        /// </summary>
        static bool ParseValueExpressionUnaryMemberAccess_Swizzle(ref Reader reader, in ValueExpressionParsingResult currentValue, out ValueExpressionParsingResult value)
        {
            var pos = reader.Pos;
            if (!reader.EatSemantic('.'))
            {
                value = default;
                return false;
            }

            var swizzlePos = reader.Pos;
            reader.SkipToNextSemanticTokenOrFileEnd();
            // swizzlePos is retaken after skipping to the next token, so error ranges start at the
            // first component character.
            swizzlePos = reader.Pos;

            if (!reader.TryReadIdentifier(out var swizzle))
            {
                reader.LogErrorAtPositionFromTo("Expected swizzle components after '.'.", pos, reader.Pos);
                value = Error();
                return true;
            }

            // A swizzle has 1 to 4 components, so ".xyzwx" is rejected here.
            if (swizzle.Length is 0 or > 4)
            {
                reader.LogErrorAtPositionFromTo($"Invalid swizzle '{swizzle}'.", "Swizzles must contain between 1 and 4 components.", swizzlePos, reader.Pos);
                value = Error();
                return true;
            }

            var sourceType = currentValue.GetExprType();
            // The component count of the source type bounds the allowed indices below.
            var sourceComponentCount = GetExprSelfComponentCount(sourceType);
            if (sourceType is not (StyleVariableDataType.Color or StyleVariableDataType.Vector2 or StyleVariableDataType.Vector3 or StyleVariableDataType.Vector4))
            {
                reader.LogErrorAtPositionFromTo($"Cannot swizzle value of type '{sourceType}'.", "Only Color, Vector2, Vector3 and Vector4 values support component access.", pos, reader.Pos);
                value = Error();
                return true;
            }

            var packed = 0;
            for (var i = 0; i < swizzle.Length; i++)
            {
                if (!TryGetSwizzleComponentIndex(swizzle[i], out var componentIndex))
                {
                    reader.LogErrorAtPositionFromTo($"Invalid swizzle component '{swizzle[i]}'.", "Allowed components are x/y/z/w or r/g/b/a.", swizzlePos, reader.Pos);
                    value = Error();
                    return true;
                }

                // Rejects components beyond the source width. On a Vector2, an index of 2 or more
                // is reported here.
                if (componentIndex >= sourceComponentCount)
                {
                    reader.LogErrorAtPositionFromTo($"Swizzle '{swizzle}' accesses component '{swizzle[i]}' that does not exist on type '{sourceType}'.", swizzlePos, reader.Pos);
                    value = Error();
                    return true;
                }

                // Each component index takes 8 bits, with the i-th at bit i*8. Indices 0 then 1
                // pack to 0 | (1 << 8) = 256, and indices 1 then 0 pack to 1.
                packed |= componentIndex << (i * 8);
            }

            // The result has as many components as the swizzle has letters, whatever the source
            // width.
            value = MakeSwizzleValue(ref reader, in currentValue, sourceComponentCount, swizzle.Length, packed);
            return true;
        }
        /// <summary>
        /// A constant source is folded into a constant of the result type. Any other source becomes
        /// a Swizzle expression node over the source node.
        /// </summary>
        static ValueExpressionParsingResult MakeSwizzleValue(ref Reader reader, in ValueExpressionParsingResult source, int sourceComponentCount, int componentCount, int packedComponents)
        {
            if (source.IsConstant)
            {
                var result = new ValueExpressionParsingResult
                {
                    IsConstant = true,
                    ConstantType = GetScalarType(componentCount),
                };

                // Four slots are enough because the swizzle parser limits the component count to
                // 4.
                Span<float> scalars = stackalloc float[4];
                for (var i = 0; i < componentCount; i++)
                {
                    // By C# precedence this is (packedComponents >> (i * 8)) & 0xff. For packed
                    // 256 and i = 1, 256 >> 8 = 1, so component 1 of the source is read.
                    var componentIndex = packedComponents >> i * 8 & 0xff;
                    scalars[i] = GetConstantComponent(in source, componentIndex);
                }

                switch (componentCount)
                {
                case 1:
                    result.ConstantData.Float = scalars[0];
                    break;
                case 2:
                    result.ConstantData.Vector2 = new Vector2(scalars[0], scalars[1]);
                    break;
                case 3:
                    result.ConstantData.Vector3 = new Vector3(scalars[0], scalars[1], scalars[2]);
                    break;
                case 4:
                    result.ConstantData.Vector4 = new Vector4(scalars[0], scalars[1], scalars[2], scalars[3]);
                    break;
                default:
                    PgDebug.NotImplemented($"Swizzle component count {componentCount}.");
                    break;
                }

                return result;
            }

            // The node keeps the source node, both component counts and the packed indices.
            var node = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
            node->NodeType = ExpressionType.Swizzle;
            node->ValueType = GetScalarType(componentCount);
            node->Swizzle.Value = source.Node;
            node->Swizzle.SourceComponentCount = sourceComponentCount;
            node->Swizzle.ComponentCount = componentCount;
            node->Swizzle.Components = packedComponents;
            return new ValueExpressionParsingResult
            {
                IsConstant = false,
                Node = node,
            };

            // Maps a component count to a result type: 1 gives Float, 2 Vector2, 3 Vector3, and
            // any other count gives Vector4.
            static StyleVariableDataType GetScalarType(int componentCount)
            {
                return componentCount switch
                {
                    1 => StyleVariableDataType.Float,
                    2 => StyleVariableDataType.Vector2,
                    3 => StyleVariableDataType.Vector3,
                    _ => StyleVariableDataType.Vector4,
                };
            }
        }
    }
}
