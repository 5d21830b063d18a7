/*
 * Builds value expressions for the style sheet parser. Each result is either a folded constant or
 * an ExpressionNode allocated zeroed from reader.ScratchArena and linked by pointer.
 * TryParseBinaryOpSuffix handles infix operators by precedence, recursing through
 * ParseValueExpression for the right operand, folding constant pairs and otherwise type-checking a
 * BinaryOp node. TryScopeCapture handles parentheses: one expression gives a grouped value, while
 * a comma-separated list is flattened into at most four float components by
 * TryAppendVectorComponents and BroadcastComponentToFloat, then turned into a constant or a
 * MakeVec node by BuildVectorDeclaration. The remaining helpers parse px and % suffixes,
 * identifier-led values and the forced keyword.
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
        /// Returns one float-typed component of source. Float passes through unchanged and Int is
        /// converted, with componentIndex ignored for both since they have a single component.
        /// Vector and color types are handed to ExtractComponentFromVector with their component
        /// count. For example, a constant Int 3 becomes a constant Float 3.0.
        /// </summary>
        internal static unsafe ValueExpressionParsingResult BroadcastComponentToFloat(
            ref Reader reader,
            in ValueExpressionParsingResult source,
            int componentIndex)
        {
            var type = source.GetExprType();
            switch (type)
            {
            case StyleVariableDataType.Float:
                return source;

            case StyleVariableDataType.Int:
                if (source.IsConstant)
                {
                    return new ValueExpressionParsingResult
                    {
                        IsConstant = true,
                        ConstantType = StyleVariableDataType.Float,
                        ConstantData = new ExpressionNode.Data_Constant
                        {
                            Float = source.ConstantData.Int,
                        },
                    };
                }
                else
                {
                    // A non-constant Int cannot be converted now, so it is wrapped in a Cast node
                    // typed Float whose operand is the original node, and consumers see a Float
                    // either way.
                    var castNode = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
                    castNode->NodeType = ExpressionType.Cast;
                    castNode->ValueType = StyleVariableDataType.Float;
                    castNode->Cast.Operand = source.Node;
                    return new ValueExpressionParsingResult
                    {
                        IsConstant = false,
                        Node = castNode,
                    };
                }

            default:
            {
                // On the TryAppendVectorComponents path, types with a component count of 0 are
                // rejected before reaching here, so only vector and color types arrive.
                int componentCount = GetValueTypeComponentCount(type);
                return ExtractComponentFromVector(ref reader, source, componentCount, 1, componentIndex);
            }
            }
        }

        /// <summary>
        /// Counts the float components a value contributes to a vector declaration. Color counts as
        /// 4, like Vector4. A return of 0 marks a type that cannot be used as a component source,
        /// including Bool and any type not listed.
        /// </summary>
        internal static int GetValueTypeComponentCount(StyleVariableDataType type)
        {
            switch (type)
            {
            case StyleVariableDataType.Float:
            case StyleVariableDataType.Int:
                return 1;
            case StyleVariableDataType.Vector2:
                return 2;
            case StyleVariableDataType.Vector3:
                return 3;
            case StyleVariableDataType.Vector4:
            case StyleVariableDataType.Color:
                return 4;
            default:
                return 0;
            }
        }

        /// <summary>
        /// The inverse mapping for 1 to 4 components. It never produces Color, so four components
        /// built from a color become a Vector4. Any other count logs NotImplemented and returns
        /// INVALID.
        /// </summary>
        internal static StyleVariableDataType GetVectorTypeFromComponentCount(int componentCount)
        {
            switch (componentCount)
            {
            case 1:
                return StyleVariableDataType.Float;
            case 2:
                return StyleVariableDataType.Vector2;
            case 3:
                return StyleVariableDataType.Vector3;
            case 4:
                return StyleVariableDataType.Vector4;
            default:
                PgDebug.NotImplemented($"Component count {componentCount}.");
                return StyleVariableDataType.INVALID;
            }
        }

        /// <summary>
        /// Both naming schemes share indices, so r and x give 0 and a and w give 3. An unknown
        /// letter returns false with the index set to 0.
        /// </summary>
        internal static bool TryGetVectorComponentIndex(char componentName, out int componentIndex)
        {
            switch (componentName)
            {
            case 'r':
            case 'x':
                componentIndex = 0;
                return true;
            case 'g':
            case 'y':
                componentIndex = 1;
                return true;
            case 'b':
            case 'z':
                componentIndex = 2;
                return true;
            case 'a':
            case 'w':
                componentIndex = 3;
                return true;
            default:
                componentIndex = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads one component of a constant as a float. Float and Int ignore componentIndex, an
        /// Int being converted. Color is read through V4, so r, g, b and a are indices 0 to 3. For
        /// vector and color types the index must be below the type's component count.
        /// </summary>
        internal static float GetComponentFromConstant(
            in ValueExpressionParsingResult source,
            int componentIndex)
        {
            switch (source.ConstantType)
            {
            case StyleVariableDataType.Float:
                return source.ConstantData.Float;
            case StyleVariableDataType.Int:
                return source.ConstantData.Int;
            case StyleVariableDataType.Color:
                return source.ConstantData.Color.V4[componentIndex];
            case StyleVariableDataType.Vector2:
                return source.ConstantData.Vector2[componentIndex];
            case StyleVariableDataType.Vector3:
                return source.ConstantData.Vector3[componentIndex];
            case StyleVariableDataType.Vector4:
                return source.ConstantData.Vector4[componentIndex];
            default:
                PgDebug.NotImplemented($"Constant component access for {source.ConstantType}.");
                return 0f;
            }
        }

        /// <summary>
        /// A constant Float 0.0.
        /// </summary>
        internal static ValueExpressionParsingResult MakeDefaultFloat()
        {
            return new ValueExpressionParsingResult
            {
                IsConstant = true,
                ConstantType = StyleVariableDataType.Float,
                ConstantData = new ExpressionNode.Data_Constant { Float = 0.0f },
            };
        }

        /// <summary>
        /// Returns false without consuming anything only when the next identifier is not px. Once
        /// px is eaten it always returns true, even after logging an error, so the caller keeps
        /// parsing with a substitute value. For example, 12px becomes a constant Pixels 12.0, the
        /// Int being converted through AsConstantFloat.
        /// </summary>
        internal static bool TryParsePixelsSuffix(
            ref Reader reader,
            in ValueExpressionParsingResult currentValue,
            out ValueExpressionParsingResult value)
        {
            // The position is taken before px is eaten, so the logged error span covers the unit
            // token.
            Reader.Position unitStart = reader.Pos;
            if (reader.EatIdentifierSemantic("px"))
            {
                if (currentValue.IsConstant)
                {
                    if (currentValue.ConstantType == StyleVariableDataType.Int ||
                        currentValue.ConstantType == StyleVariableDataType.Float)
                    {
                        value = new ValueExpressionParsingResult
                        {
                            IsConstant = true,
                            ConstantType = StyleVariableDataType.Pixels,
                            ConstantData = new ExpressionNode.Data_Constant
                            {
                                Float = currentValue.AsConstantFloat(),
                            }
                        };
                        return true;
                    }
                    
                    reader.LogErrorAtPositionFromTo(
                        $"Pixel value expected prior expression of type int or float, but got \'{currentValue.ConstantType}\'.", unitStart, reader.Pos);
                }
                else
                {
                    reader.LogErrorAtPositionFromTo(
                        "Non-const pixel values are not supported yet.", unitStart, reader.Pos);
                }

                // Error recovery: a Pixels constant of 0 stands in after either error above.
                value = new ValueExpressionParsingResult
                {
                    IsConstant = true,
                    ConstantType = StyleVariableDataType.Pixels,
                    ConstantData = new ExpressionNode.Data_Constant
                    {
                        Float = 0.0f,
                    },
                };
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Same structure as the px suffix, but the value is stored as a fraction: 50% becomes a
        /// Percent constant 0.5 and 12.5% becomes 0.125. After an error it returns true with a
        /// Percent constant 0.
        /// </summary>
        internal static bool TryParsePercentSuffix(
            ref Reader reader,
            in ValueExpressionParsingResult currentValue,
            out ValueExpressionParsingResult value)
        {
            Reader.Position unitStart = reader.Pos;
            if (reader.EatSemantic('%'))
            {
                if (currentValue.IsConstant)
                {
                    if (currentValue.ConstantType == StyleVariableDataType.Int ||
                        currentValue.ConstantType == StyleVariableDataType.Float)
                    {
                        value = new ValueExpressionParsingResult
                        {
                            IsConstant = true,
                            ConstantType = StyleVariableDataType.Percent,
                            ConstantData = new ExpressionNode.Data_Constant
                            {
                                Float = currentValue.AsConstantFloat() / 100.0f,
                            }
                        };
                        return true;
                    }
                    
                    reader.LogErrorAtPositionFromTo(
                        $"Percent value expected prior expression of type int or float, but got \'{currentValue.ConstantType}\'.", unitStart, reader.Pos);
                }
                else
                {
                    reader.LogErrorAtPositionFromTo(
                        "Non-const percent values are not supported yet.", unitStart, reader.Pos);
                }

                value = new ValueExpressionParsingResult
                {
                    IsConstant = true,
                    ConstantType = StyleVariableDataType.Percent,
                    ConstantData = new ExpressionNode.Data_Constant
                    {
                        Float = 0.0f,
                    },
                };
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Parses the given identifier, optionally followed by a numeric expression. The value
        /// starts as a constant of the given type with Float set to 1.0, so the identifier alone
        /// yields 1.0, and identifier 2 yields 2.0 when the following expression folds to an Int or
        /// Float constant. Only the Float field is ever written, whatever the type. It returns true
        /// whenever the identifier was eaten, even after logging an error; if ParseValueExpression
        /// returns false, nothing is logged here and 1.0 stands.
        /// </summary>
        internal static bool TryParseIdentifierExpression(
            ref Reader reader,
            string identifier,
            StyleVariableDataType type,
            out ValueExpressionParsingResult value)
        {
            if (reader.EatIdentifierSemantic(identifier))
            {
                value = new ValueExpressionParsingResult
                {
                    IsConstant = true,
                    ConstantType = type,
                    ConstantData = new ExpressionNode.Data_Constant
                    {
                        Float = 1.0f,
                    },
                };
                
                // This position is the start of the error span for a non-numeric or non-constant
                // trailing expression.
                Reader.Position constValueStart = reader.Pos;
                if (ParseValueExpression(ref reader, out ValueExpressionParsingResult constValueResult, 0, true))
                {
                    if (constValueResult.IsConstant)
                    {
                        if (constValueResult.ConstantType == StyleVariableDataType.Int ||
                            constValueResult.ConstantType == StyleVariableDataType.Float)
                        {
                            value.ConstantData.Float = constValueResult.AsConstantFloat();
                        }
                        else
                        {
                            reader.LogErrorAtPositionFromTo(
                                $"{identifier} expected a float or int expression, but got an expression of type \'{constValueResult.ConstantType}\'.", constValueStart, reader.Pos);
                        }
                    }
                    else
                    {
                        reader.LogErrorAtPositionFromTo(
                            $"Non-constant {identifier} values are not yet supported.", constValueStart, reader.Pos);
                    }
                }
                
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Turns the identifier forced into a constant Keyword value; returns false without
        /// consuming anything otherwise.
        /// </summary>
        internal static bool TryParseForcedConstant(
                ref Reader reader,
                out ValueExpressionParsingResult value)
        {
            if (reader.EatIdentifierSemantic("forced"))
            {
                value = new ValueExpressionParsingResult()
                {
                    IsConstant = true,
                    ConstantType = StyleVariableDataType.Keyword,
                    ConstantData = new()
                    {
                        Keyword = PropertyKeyword.Forced,
                    },
                };
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// One step of precedence climbing. It peeks at the next semantic character without
        /// consuming it: + and - have precedence 1, * and / have precedence 2, and anything else
        /// returns false. An operator not stronger than minPrecedence is left for an outer call.
        /// The right operand is parsed with this operator's precedence as the minimum, so in 1 + 2
        /// * 3 the * still binds inside the right operand (2 &gt; 1), while in 1 - 2 - 3 the second
        /// - is refused there (1 &lt;= 1) and the result groups as (1 - 2) - 3.
        /// </summary>
        internal static unsafe bool TryParseBinaryOpSuffix(ref Reader reader, int minPrecedence, in ValueExpressionParsingResult left, out ValueExpressionParsingResult value)
        {
            // Whitespace is skipped first so that reader.Current is the operator character itself.
            reader.SkipToNextSemanticTokenOrFileEnd();
            char opChar = reader.Current;
            BinaryOp op;
            int opPrecedence;
            Reader.Position opStart = reader.Pos;

            switch (opChar)
            {
            case '+':
                op = BinaryOp.Add;
                opPrecedence = 1;
                break;
            case '-':
                op = BinaryOp.Subtract;
                opPrecedence = 1;
                break;
            case '*':
                op = BinaryOp.Multiply;
                opPrecedence = 2;
                break;
            case '/':
                op = BinaryOp.Divide;
                opPrecedence = 2;
                break;
            default:
                value = default;
                return false;
            }

            // Nothing has been consumed yet, so returning here leaves the operator in place for a
            // caller with a lower minimum.
            if (opPrecedence <= minPrecedence)
            {
                value = default;
                return false; // precedence too low, stop parsing and let the caller handle this
            }

            // The operator is consumed only after the precedence check passes.
            reader.Advance(1);

            Reader.Position rightOperandStart = reader.Pos;
            // If this fails, the operator has already been consumed and the error is logged at the
            // next token.
            if (!ParseValueExpression(ref reader, out ValueExpressionParsingResult right, opPrecedence, false))
            {
                reader.LogErrorForNextSemanticToken("Expected valid expression.");
                value = default;
                return false;
            }
            
            // When both operands are constant, no node is built and the fold's success and value
            // are returned as they are.
            if (left.IsConstant && right.IsConstant)
            {
                // Come on, let's const fold this.
                return TryFoldConstants(left, op, right, out value);
            }
            
            // At least one of the operands isn't constant, so we'll have to build an expression node now.
            ExpressionNode* node = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
            node->NodeType = ExpressionType.BinaryOp;
            node->BinaryOp.Op = op;
            // Both operands go through ToNode, and the type checks below read ValueType from the
            // returned nodes.
            node->BinaryOp.Left = left.ToNode(ref reader);
            node->BinaryOp.Right = right.ToNode(ref reader);

            // Perform type checking.
            switch (node->BinaryOp.Left->ValueType)
            {
            // Result type rules: Float with Float or Int gives Float; Int with Int stays Int; a
            // scalar with a vector or color takes the vector type; a vector or color with a scalar
            // or the same type keeps the left type; Bool pairs only with Bool. For example, 2 *
            // color is Color, and vec2 + vec3 fails through NotImplemented.
            case StyleVariableDataType.Float:
                switch (node->BinaryOp.Right->ValueType)
                {
                case StyleVariableDataType.Float:
                case StyleVariableDataType.Int:
                    node->ValueType = StyleVariableDataType.Float;
                    break;
                case StyleVariableDataType.Bool:
                    {
                        reader.LogErrorAtPositionFromTo(
                            $"There are no binary operations defined between Bool and non-Bool values.",
                            opStart, rightOperandStart);
                        value = default;
                        return false;
                    }
                case StyleVariableDataType.Vector2:
                case StyleVariableDataType.Vector3:
                case StyleVariableDataType.Vector4:
                case StyleVariableDataType.Color:
                    // A scalar on the left broadcasts onto the right-hand vector, so 0.5 * vec3 is
                    // typed Vector3.
                    node->ValueType = node->BinaryOp.Right->ValueType;
                    break;
                default:
                    PgDebug.NotImplemented($"Type for right-hand side of binary operator: " +
                                           $"{node->BinaryOp.Right->ValueType.ToString()}");
                    value = default;
                    return false;
                }
                break;
            case StyleVariableDataType.Int:
                switch (node->BinaryOp.Right->ValueType)
                {
                case StyleVariableDataType.Float:
                    node->ValueType = StyleVariableDataType.Float;
                    break;
                case StyleVariableDataType.Int:
                    node->ValueType = StyleVariableDataType.Int;
                    break;
                case StyleVariableDataType.Bool:
                    {
                        reader.LogErrorAtPositionFromTo(
                            $"There are no binary operations defined between Bool and non-Bool values.",
                            opStart, rightOperandStart);
                        value = default;
                        return false;
                    }
                case StyleVariableDataType.Vector2:
                case StyleVariableDataType.Vector3:
                case StyleVariableDataType.Vector4:
                case StyleVariableDataType.Color:
                    node->ValueType = node->BinaryOp.Right->ValueType;
                    break;
                default:
                    PgDebug.NotImplemented($"Type for right-hand side of binary operator: " +
                                           $"{node->BinaryOp.Right->ValueType.ToString()}");
                    value = default;
                    return false;
                }
                break;
            case StyleVariableDataType.Bool:
                if (node->BinaryOp.Right->ValueType != StyleVariableDataType.Bool)
                {
                    reader.LogErrorAtPositionFromTo(
                        $"There are no binary operations defined between Bool and non-Bool values.",
                        opStart, rightOperandStart);
                    value = default;
                    return false;
                }
                node->ValueType = StyleVariableDataType.Bool;
                break;
            case StyleVariableDataType.Vector2:
            case StyleVariableDataType.Vector3:
            case StyleVariableDataType.Vector4:
            case StyleVariableDataType.Color:
            {
                // A vector or color on the left accepts a scalar or exactly the same type.
                // Mismatched sizes such as Vector2 with Vector3, and Vector4 with Color, fall to
                // NotImplemented and fail.
                StyleVariableDataType rightType = node->BinaryOp.Right->ValueType;
                if (rightType == StyleVariableDataType.Int ||
                    rightType == StyleVariableDataType.Float ||
                    rightType == node->BinaryOp.Left->ValueType)
                {
                    node->ValueType = node->BinaryOp.Left->ValueType;
                }
                else
                {
                    PgDebug.NotImplemented($"Type for right-hand side of binary operator: " +
                                           $"{node->BinaryOp.Right->ValueType.ToString()}");
                    value = default;
                    return false;
                }
                break;
            }
            }

            // Reached only when a result type was chosen; the value is non-constant and points at
            // the new node.
            value = new()
            {
                IsConstant = false,
                Node = node,
            };
            return true;
        }

        /// <summary>
        /// Parses a parenthesised expression. Returns false without consuming anything when there
        /// is no opening parenthesis. Without a comma, the inner value is returned as is, so (x) is
        /// a plain grouping. With commas, each element is flattened into float components, so
        /// (vec2, 1) gives three components and a Vector3, and (1, 2, 3, 4) gives a Vector4 rather
        /// than a Color.
        /// </summary>
        internal static unsafe bool TryScopeCapture(ref Reader reader, out ValueExpressionParsingResult value)
        {
            if (!reader.EatSemantic('('))
            {
                value = default;
                return false;
            }

            // A minimum precedence of 0 inside the parentheses lets every operator bind, so (1 +
            // 2) * 3 groups the addition first.
            if (!ParseValueExpression(ref reader, out value, 0, true))
            {
                reader.LogErrorForNextSemanticToken("Expected valid expression inside parentheses.");
                return false;
            }
            
            if (!reader.EatSemantic(','))
            {
                reader.ExpectSemantic(')');
                return true;
            }

            // Four slots match the limit that TryAppendVectorComponents checks before writing, so
            // the span is never overrun.
            Span<ValueExpressionParsingResult> components = stackalloc ValueExpressionParsingResult[4];
            int componentCount = 0;
            if (!TryAppendVectorComponents(ref reader, value, components, ref componentCount))
            {
                value = default;
                return false;
            }

            // Each iteration parses one comma-separated element and flattens it. The loop ends at
            // the first element not followed by a comma.
            while (true)
            {
                Reader.Position componentStart = reader.Pos;
                if (!ParseValueExpression(ref reader, out ValueExpressionParsingResult componentValue, 0, true))
                {
                    reader.LogErrorForNextSemanticToken("Expected valid expression for vector component declaration after ','.");
                    value = default;
                    return false;
                }

                if (!TryAppendVectorComponents(ref reader, componentValue, components, ref componentCount))
                {
                    value = default;
                    return false;
                }

                // A comma directly before the closing parenthesis, as in (1, 2,), is rejected
                // instead of being read as an empty element.
                if (reader.EatSemantic(','))
                {
                    if (reader.PeekSemantic(')'))
                    {
                        reader.LogErrorAtPositionFromTo(
                            "Trailing commas are not supported in vector declarations.",
                            componentStart,
                            reader.Pos);
                        value = default;
                        return false;
                    }
                    continue;
                }
                break;
            }

            // The closing parenthesis is required here; without it the vector value is discarded.
            if (!reader.ExpectSemantic(')'))
            {
                value = default;
                return false;
            }

            if (componentCount is < 2 or > 4)
            {
                reader.LogErrorForNextSemanticToken(
                    $"Invalid vector declaration with {componentCount} components.",
                    "Vector declarations require 2, 3 or 4 components.");
                value = default;
                return false;
            }

            value = BuildVectorDeclaration(ref reader, components, componentCount);
            return true;
        }

        /// <summary>
        /// Appends every component of source as a float-typed value through
        /// BroadcastComponentToFloat. A type with 0 components, or a total above 4, is rejected
        /// before anything is written, so a failed call leaves components and componentCount
        /// unchanged. For example, two existing components plus a Vector3 makes 5 and logs "Too
        /// many vector components (5)".
        /// </summary>
        internal static bool TryAppendVectorComponents(
            ref Reader reader,
            in ValueExpressionParsingResult source,
            Span<ValueExpressionParsingResult> components,
            ref int componentCount)
        {
            StyleVariableDataType sourceType = source.GetExprType();
            int sourceSize = GetValueTypeComponentCount(sourceType);
            if (sourceSize == 0)
            {
                reader.LogErrorForNextSemanticToken(
                    $"Invalid vector component source of type \'{sourceType}\'.",
                    "Vector declarations can be composed from float, int, vector and color values.");
                return false;
            }

            if (componentCount + sourceSize > 4)
            {
                reader.LogErrorForNextSemanticToken(
                    $"Too many vector components ({componentCount + sourceSize}).",
                    "Vector declarations can contain at most 4 components.");
                return false;
            }

            for (int i = 0; i < sourceSize; ++i)
            {
                components[componentCount++] = BroadcastComponentToFloat(ref reader, source, i);
            }

            return true;
        }

        /// <summary>
        /// Turns two to four float-typed components into a vector value. When every component is
        /// constant, the vector is folded into a Vector2, Vector3 or Vector4 constant. Otherwise a
        /// MakeVec node is built, and each component, constant or not, is converted with ToNode.
        /// The result type comes from GetVectorTypeFromComponentCount, so it is never Color.
        /// </summary>
        internal static unsafe ValueExpressionParsingResult BuildVectorDeclaration(
            ref Reader reader,
            Span<ValueExpressionParsingResult> components,
            int componentCount)
        {
            bool allComponentsConstant = true;
            for (int i = 0; i < componentCount; ++i)
            {
                if (!components[i].IsConstant)
                {
                    allComponentsConstant = false;
                    break;
                }
            }

            // Folding applies only when all components are constant; a single non-constant
            // component sends the whole vector down the node path below.
            if (allComponentsConstant)
            {
                ValueExpressionParsingResult result = new ValueExpressionParsingResult
                {
                    IsConstant = true,
                    ConstantType = GetVectorTypeFromComponentCount(componentCount),
                };

                switch (componentCount)
                {
                case 2:
                    result.ConstantData.Vector2 = new Vector2(
                        components[0].AsConstantFloat(),
                        components[1].AsConstantFloat());
                    break;
                case 3:
                    result.ConstantData.Vector3 = new Vector3(
                        components[0].AsConstantFloat(),
                        components[1].AsConstantFloat(),
                        components[2].AsConstantFloat());
                    break;
                case 4:
                    result.ConstantData.Vector4 = new Vector4(
                        components[0].AsConstantFloat(),
                        components[1].AsConstantFloat(),
                        components[2].AsConstantFloat(),
                        components[3].AsConstantFloat());
                    break;
                default:
                    PgDebug.NotImplemented($"Vector component count {componentCount}.");
                    break;
                }

                return result;
            }

            // The node's value type is set from the component count before the matching MakeVec
            // fields are filled.
            ExpressionNode* node = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
            node->ValueType = GetVectorTypeFromComponentCount(componentCount);
            
            switch (componentCount)
            {
            case 2:
                node->NodeType = ExpressionType.MakeVec2;
                node->MakeVec2.X = components[0].ToNode(ref reader);
                node->MakeVec2.Y = components[1].ToNode(ref reader);
                break;
            case 3:
                node->NodeType = ExpressionType.MakeVec3;
                node->MakeVec3.X = components[0].ToNode(ref reader);
                node->MakeVec3.Y = components[1].ToNode(ref reader);
                node->MakeVec3.Z = components[2].ToNode(ref reader);
                break;
            case 4:
                node->NodeType = ExpressionType.MakeVec4;
                node->MakeVec4.X = components[0].ToNode(ref reader);
                node->MakeVec4.Y = components[1].ToNode(ref reader);
                node->MakeVec4.Z = components[2].ToNode(ref reader);
                node->MakeVec4.W = components[3].ToNode(ref reader);
                break;
            default:
                PgDebug.NotImplemented($"Vector component count {componentCount}.");
                break;
            }

            return new ValueExpressionParsingResult
            {
                IsConstant = false,
                Node = node,
            };
        }
    }
}
