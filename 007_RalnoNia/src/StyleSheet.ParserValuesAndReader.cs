/*
 * Parses style-sheet values and supports the reader that walks the text. Constant operands of
 * binary expressions are folded at parse time, with result types chosen by operand types, and
 * constants become expression nodes on the scratch arena only when a node is needed. Signature
 * sets precompute their longest parameter list and whether any parameter is a shape. Shape
 * expressions form a linked list that is later written into a program. On the Reader side,
 * statement ranges turn into error locations, and variables, properties and shapes go to the
 * innermost open scope: the modifier, then the style, then the style sheet. The same side makes
 * unique anonymous names and reads numbers and keywords.
 */
namespace RalnoNia;

using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using RalnoNia.Debugging;
using RalnoNia.Internal;
using RalnoNia.Memory;
using static PgMath;

public partial struct StyleSheet : IDisposable {

    public static partial class Parser {

        [StructLayout(LayoutKind.Explicit)]
        public partial struct ValueExpressionParsingResult {
            /// <summary>
            /// Widens an Int constant to float so callers get one numeric type. Non-constant
            /// results and other constant types panic, and the final return 0 gives the method a
            /// value on any path where PgDebug.Panic returns control.
            /// </summary>
            public unsafe float AsConstantFloat() {
                if (IsConstant) {
                    if (ConstantType == StyleVariableDataType.Float) {
                        return ConstantData.Float;
                    } else if (ConstantType == StyleVariableDataType.Int) {
                        // Implicit int-to-float conversion, e.g. 3 becomes 3.0f.
                        return ConstantData.Int;
                    }

                    PgDebug.Panic($"Expected Float or Int constant, but got '{ConstantType}'. This should not happen; the parser should already have checked the type before this call.");
                } else {
                    PgDebug.Panic($"Expected Float or Int constant, but got a non-constant expression of type '{Node->ValueType}'. This should not happen; the parser should already have checked the node before this call.");
                }

                return 0;
            }

            /// <summary>
            /// Turns a constant into a zeroed ExpressionNode pushed on the reader's scratch arena,
            /// so callers can treat constant and computed results the same way. The node lives only
            /// as long as that arena. Non-constant results already carry a node, which is returned
            /// as is.
            /// </summary>
            public unsafe ExpressionNode* ToNode(ref Reader reader) {
                if (IsConstant) {
                    var node = reader.ScratchArena.PushStructZeroed<ExpressionNode>();
                    node->NodeType = ExpressionType.Constant;
                    node->ValueType = ConstantType;
                    node->Constant = ConstantData;
                    return node;
                } else {
                    return Node;
                }
            }

            /// <summary>
            /// Reads the type from the inline constant or from the node, so a constant result never
            /// dereferences Node.
            /// </summary>
            public unsafe StyleVariableDataType GetExprType() {
                if (IsConstant) {
                    return ConstantType;
                } else {
                    return Node->ValueType;
                }
            }

            /// <summary>
            /// Marked constant so that GetExprType returns INVALID from ConstantType without
            /// touching the Node pointer.
            /// </summary>
            public static readonly ValueExpressionParsingResult Invalid = new() {
                IsConstant = true,
                ConstantType = StyleVariableDataType.INVALID
            };
        }


        /// <summary>
        /// Builds a zero-valued constant of the requested type without allocating. Types not
        /// listed, Float among them, fall to the default branch and zero the Float slot.
        /// </summary>
        internal static ValueExpressionParsingResult AllocConstantWithType(StyleVariableDataType expressionType) {
            var result = new ValueExpressionParsingResult {
                IsConstant = true,
                ConstantType = expressionType,
            };

            switch (expressionType) {
                case StyleVariableDataType.Bool: result.ConstantData.Boolean = false; break;
                case StyleVariableDataType.Int: result.ConstantData.Int = 0; break;
                case StyleVariableDataType.Color: result.ConstantData.Color = default; break;
                case StyleVariableDataType.Vector2: result.ConstantData.Vector2 = default; break;
                case StyleVariableDataType.Vector3: result.ConstantData.Vector3 = default; break;
                case StyleVariableDataType.Vector4: result.ConstantData.Vector4 = default; break;
                default: result.ConstantData.Float = default; break;
            }
            return result;
        }

        /// <summary>
        /// Folds a binary operation on two constants. Only ConstantType and ConstantData of the
        /// operands are read, so both are expected to be constants. Float with Float, Int with
        /// Float and Float with Int give Float; Int with Int gives Int. Color, Vector2, Vector3 and
        /// Vector4 accept a Float on the right or the same type. Any other pairing, Bool, or an
        /// unlisted operator sets value to default and returns false.
        /// </summary>
        internal static bool TryEvalConstantBinaryExpression(in ValueExpressionParsingResult left, BinaryOp op, in ValueExpressionParsingResult right,
            out ValueExpressionParsingResult value) {
            // Only IsConstant is set here; each successful branch sets ConstantType before writing
            // the matching ConstantData slot.
            value = new() {
                IsConstant = true,
            };

            switch (left.ConstantType) {
                case StyleVariableDataType.Float: {
                    switch (right.ConstantType) {
                        case StyleVariableDataType.Float: {
                            value.ConstantType = StyleVariableDataType.Float;

                            switch (op) {
                                case BinaryOp.Add: value.ConstantData.Float = left.ConstantData.Float + right.ConstantData.Float; break;
                                case BinaryOp.Subtract: value.ConstantData.Float = left.ConstantData.Float - right.ConstantData.Float; break;
                                case BinaryOp.Multiply: value.ConstantData.Float = left.ConstantData.Float * right.ConstantData.Float; break;
                                // Float division by zero follows IEEE rules and yields infinity or
                                // NaN rather than failing.
                                case BinaryOp.Divide: value.ConstantData.Float = left.ConstantData.Float / right.ConstantData.Float; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        case StyleVariableDataType.Int: {
                            value.ConstantType = StyleVariableDataType.Float;

                            switch (op) {
                                // The Int operand is converted to float before the operation, e.g.
                                // 1.5f + 2 = 3.5f.
                                case BinaryOp.Add: value.ConstantData.Float = left.ConstantData.Float + right.ConstantData.Int; break;
                                case BinaryOp.Subtract: value.ConstantData.Float = left.ConstantData.Float - right.ConstantData.Int; break;
                                case BinaryOp.Multiply: value.ConstantData.Float = left.ConstantData.Float * right.ConstantData.Int; break;
                                case BinaryOp.Divide: value.ConstantData.Float = left.ConstantData.Float / right.ConstantData.Int; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        default: goto Unimplement;
                    }

                    break;
                }
                case StyleVariableDataType.Int: {
                    switch (right.ConstantType) {
                        case StyleVariableDataType.Float: {
                            value.ConstantType = StyleVariableDataType.Float;

                            switch (op) {
                                case BinaryOp.Add: value.ConstantData.Float = left.ConstantData.Int + right.ConstantData.Float; break;
                                case BinaryOp.Subtract: value.ConstantData.Float = left.ConstantData.Int - right.ConstantData.Float; break;
                                case BinaryOp.Multiply: value.ConstantData.Float = left.ConstantData.Int * right.ConstantData.Float; break;
                                // The Int operand is promoted to float first, so 1 / 2.0f gives
                                // 0.5f and not 0.
                                case BinaryOp.Divide: value.ConstantData.Float = left.ConstantData.Int / right.ConstantData.Float; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        case StyleVariableDataType.Int: {
                            value.ConstantType = StyleVariableDataType.Int;

                            switch (op) {
                                case BinaryOp.Add: value.ConstantData.Int = left.ConstantData.Int + right.ConstantData.Int; break;
                                case BinaryOp.Subtract: value.ConstantData.Int = left.ConstantData.Int - right.ConstantData.Int; break;
                                case BinaryOp.Multiply: value.ConstantData.Int = left.ConstantData.Int * right.ConstantData.Int; break;
                                // Integer division truncates toward zero, so 7 / 2 = 3 and -7 / 2
                                // = -3. A zero divisor throws DivideByZeroException instead of
                                // returning false.
                                case BinaryOp.Divide: value.ConstantData.Int = left.ConstantData.Int / right.ConstantData.Int; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        default:
                            goto Unimplement;
                    }

                    break;
                }
                case StyleVariableDataType.Color: {
                    switch (right.ConstantType) {
                        case StyleVariableDataType.Float: {
                            value.ConstantType = StyleVariableDataType.Color;

                            switch (op) {
                                case BinaryOp.Add:
                                case BinaryOp.Subtract:
                                // A Color with a scalar supports only multiplication; add,
                                // subtract and divide go to the shared failure label.
                                case BinaryOp.Divide: goto Unimplement;
                                case BinaryOp.Multiply: value.ConstantData.Color = left.ConstantData.Color * right.ConstantData.Float; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        case StyleVariableDataType.Color: {
                            value.ConstantType = StyleVariableDataType.Color;

                            switch (op) {
                                case BinaryOp.Subtract:
                                // Two colors can only be added or multiplied; subtract and divide
                                // are reported as unsupported.
                                case BinaryOp.Divide: goto Unimplement;
                                case BinaryOp.Add: value.ConstantData.Color = left.ConstantData.Color + right.ConstantData.Color; break;
                                case BinaryOp.Multiply: value.ConstantData.Color = left.ConstantData.Color * right.ConstantData.Color; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        default:
                            goto Unimplement;
                    }

                    break;
                }
                case StyleVariableDataType.Vector2: {
                    switch (right.ConstantType) {
                        case StyleVariableDataType.Float: {
                            value.ConstantType = StyleVariableDataType.Vector2;

                            switch (op) {
                                case BinaryOp.Add:
                                // A vector with a scalar can only be scaled by multiplication or
                                // division; adding or subtracting a scalar is unsupported.
                                case BinaryOp.Subtract: goto Unimplement;
                                case BinaryOp.Multiply: value.ConstantData.Vector2 = left.ConstantData.Vector2 * right.ConstantData.Float; break;
                                case BinaryOp.Divide: value.ConstantData.Vector2 = left.ConstantData.Vector2 / right.ConstantData.Float; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        case StyleVariableDataType.Vector2: {
                            value.ConstantType = StyleVariableDataType.Vector2;

                            switch (op) {
                                // Same-type vectors support all four operators, applied component
                                // by component by the vector operators.
                                case BinaryOp.Add: value.ConstantData.Vector2 = left.ConstantData.Vector2 + right.ConstantData.Vector2; break;
                                case BinaryOp.Subtract: value.ConstantData.Vector2 = left.ConstantData.Vector2 - right.ConstantData.Vector2; break;
                                case BinaryOp.Multiply: value.ConstantData.Vector2 = left.ConstantData.Vector2 * right.ConstantData.Vector2; break;
                                case BinaryOp.Divide: value.ConstantData.Vector2 = left.ConstantData.Vector2 / right.ConstantData.Vector2; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        default:
                            goto Unimplement;
                    }

                    break;
                }
                case StyleVariableDataType.Vector3: {
                    switch (right.ConstantType) {
                        case StyleVariableDataType.Float: {
                            value.ConstantType = StyleVariableDataType.Vector3;

                            switch (op) {
                                case BinaryOp.Add:
                                case BinaryOp.Subtract: goto Unimplement;
                                case BinaryOp.Multiply: value.ConstantData.Vector3 = left.ConstantData.Vector3 * right.ConstantData.Float; break;
                                case BinaryOp.Divide: value.ConstantData.Vector3 = left.ConstantData.Vector3 / right.ConstantData.Float; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        case StyleVariableDataType.Vector3: {
                            value.ConstantType = StyleVariableDataType.Vector3;

                            switch (op) {
                                case BinaryOp.Add: value.ConstantData.Vector3 = left.ConstantData.Vector3 + right.ConstantData.Vector3; break;
                                case BinaryOp.Subtract: value.ConstantData.Vector3 = left.ConstantData.Vector3 - right.ConstantData.Vector3; break;
                                case BinaryOp.Multiply: value.ConstantData.Vector3 = left.ConstantData.Vector3 * right.ConstantData.Vector3; break;
                                case BinaryOp.Divide: value.ConstantData.Vector3 = left.ConstantData.Vector3 / right.ConstantData.Vector3; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        default:
                            goto Unimplement;
                    }

                    break;
                }
                case StyleVariableDataType.Vector4: {
                    switch (right.ConstantType) {
                        case StyleVariableDataType.Float: {
                            value.ConstantType = StyleVariableDataType.Vector4;

                            switch (op) {
                                case BinaryOp.Add:
                                case BinaryOp.Subtract: goto Unimplement;
                                case BinaryOp.Multiply: value.ConstantData.Vector4 = left.ConstantData.Vector4 * right.ConstantData.Float; break;
                                case BinaryOp.Divide: value.ConstantData.Vector4 = left.ConstantData.Vector4 / right.ConstantData.Float; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        case StyleVariableDataType.Vector4: {
                            value.ConstantType = StyleVariableDataType.Vector4;

                            switch (op) {
                                case BinaryOp.Add: value.ConstantData.Vector4 = left.ConstantData.Vector4 + right.ConstantData.Vector4; break;
                                case BinaryOp.Subtract: value.ConstantData.Vector4 = left.ConstantData.Vector4 - right.ConstantData.Vector4; break;
                                case BinaryOp.Multiply: value.ConstantData.Vector4 = left.ConstantData.Vector4 * right.ConstantData.Vector4; break;
                                case BinaryOp.Divide: value.ConstantData.Vector4 = left.ConstantData.Vector4 / right.ConstantData.Vector4; break;
                                default: {
                                    PgDebug.NotImplemented("Binary operator: " + op);
                                    value = default;
                                    return false;
                                }
                            }

                            break;
                        }
                        default:
                            goto Unimplement;
                    }

                    break;
                }
                // Bool constants take part in no binary operation.
                case StyleVariableDataType.Bool:
                    goto Unimplement;
                // Reached for INVALID and every other left type not handled above.
                default: {
                    PgDebug.NotImplemented("Constant type: " + left.ConstantType);
                    value = default;
                    return false;
                }
            }

            // Every successful branch breaks out to here, with ConstantType and ConstantData
            // already set.
            return true;

            // Shared failure exit: reports the operator and both operand types, then clears value
            // before returning false.
            Unimplement:
            PgDebug.NotImplemented($"Constant binary operator '{op}' for {left.ConstantType} and {right.ConstantType}");
            value = default;
            return false;
        }

        /// <summary>
        /// Copies the flags and modifier tag resolved by GetRequirementType into the selector the
        /// caller supplies.
        /// </summary>
        internal static unsafe void ParseSelector(ReadOnlySpan<char> requirementStr, SelectorData* selector) {

            var reqType = GetRequirementType(requirementStr);

            selector->Type = reqType.Type;
            selector->ModifierId = reqType.ModifierTagId;
        }

        /// <summary>
        /// Logs an invalid property value from valueStart to the end of the statement, then moves
        /// the caller's reader past that statement so parsing resumes at the next one.
        /// </summary>
        internal static void LogInvalidPropertyValue(ref Reader reader, Reader.Position valueStart, string propertyName) {
            // Works on a copy of the reader, so collecting the value text does not move the
            // caller's reader before the error is logged.
            var valueEndReader = reader;
            var invalidValue = valueEndReader.SkipToEndOfCurrentStatement();
            // Strips surrounding whitespace and trailing semicolons for the message, e.g. "  red
            // ;" becomes "red".
            invalidValue = invalidValue.Trim().TrimEnd(';').Trim();

            reader.LogErrorAtPositionFromTo($"Invalid value '{invalidValue}' given for property '{propertyName}'.", "TODO: Log valid values", valueStart, valueEndReader.Pos);
            // Only now is the real reader advanced past the bad statement.
            reader.SkipToEndOfCurrentStatement();
        }

        public partial struct RequirementType {
            public RequirementType(RequirementFlags type, TagId modifierTagId) {
                Type = type;
                ModifierTagId = modifierTagId;
            }
        }

        public partial struct SignatureSet {
            /// <summary>
            /// MaxParameters ends as the longest parameter list, e.g. signatures with 1 and 3
            /// parameters give 3. HasShapes is true when any parameter of any signature is a Shape.
            /// The inner break leaves only the current signature's parameter loop, so later
            /// signatures still count toward MaxParameters.
            /// </summary>
            public SignatureSet(Signature[] signatures) {
                Signatures = signatures;
                MaxParameters = 0;
                HasShapes = false;

                for (int i = 0; i < signatures.Length; i++) {
                    MaxParameters = Max(MaxParameters, signatures[i].Parameters.Length);

                    for (int j = 0; j < signatures[i].Parameters.Length; j++) {
                        if (signatures[i].Parameters[j].Type == ParameterType.Shape) {
                            HasShapes = true;
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Lets a Signature array be used where a SignatureSet is expected, running the
            /// constructor's precomputation.
            /// </summary>
            public static implicit operator SignatureSet(Signature[] signatures) => new SignatureSet(signatures);

            /// <summary>
            /// Gives "[]" for a null or empty set, otherwise puts each signature on its own
            /// indented line inside brackets.
            /// </summary>
            public override string ToString() {
                if (Signatures == null || Signatures.Length == 0) return "[]";

                var sb = new StringBuilder();
                sb.Append("[");
                foreach (var signature in Signatures) {
                    sb.Append("\n  " + signature.ToString());
                }
                sb.Append("\n]");
                return sb.ToString();
            }
        }

        public partial struct Signature {
            public Signature(Parameter[] parameters) {
                Parameters = parameters;
            }

            public static implicit operator Signature(Parameter[] parameters) => new Signature(parameters);

            /// <summary>
            /// Gives "()" for no parameters, otherwise something like "(a:Float, b:Int)".
            /// </summary>
            public override string ToString() {
                if (Parameters == null || Parameters.Length == 0) return "()";

                var sb = new StringBuilder();
                sb.Append("(");
                foreach (var parameter in Parameters) {
                    sb.Append(parameter.ToString());
                    sb.Append(", ");
                }
                // Removes the trailing ", " after the last parameter. The early return for an
                // empty list ensures these two characters exist.
                sb.Length -= 2;
                sb.Append(")");
                return sb.ToString();
            }
        }

        public partial struct Parameter {
            /// <summary>
            /// Renders a parameter as Name:Type.
            /// </summary>
            public override string ToString() => Name + ":" + Type.ToString();
        }

        public partial struct ShapeBuilder {
            /// <summary>
            /// Appends to a singly linked list through each info's Next pointer. FirstExpression
            /// and LastExpression are both kept, so each append takes constant time, and the first
            /// item becomes both head and tail.
            /// </summary>
            public unsafe void AddExpression(ShapeExpressionInfo* info) {
                if (FirstExpression == null) {
                    FirstExpression = info;
                    LastExpression = info;
                    return;
                }

                LastExpression->Next = info;
                LastExpression = info;
            }
        }

        public partial struct ShapeExpressionInfo {
            /// <summary>
            /// Emits one shape's contribution to the program. When Expr is set, an instruction
            /// points the data at the expression. Otherwise the prebuilt ProgramToCopy is copied in
            /// at the shape's offset, and its memory is then freed.
            /// </summary>
            public unsafe void WriteToProgram(ref ProgramBuilder builder, SdShapeData* baseShapePtr, AllocationContext allocationContext) {
                if (Expr != null) {
                    // Byte offset of this shape from the base shape, plus ShapeDataOffset and 4.
                    // For example, a shape 64 bytes past the base with ShapeDataOffset 8 gives 76.
                    int expressionOffset = (int)((byte*)Shape - (byte*)baseShapePtr) + ShapeDataOffset + 4;
                    Instructions.Write_SetDataPointerOffset_To_Expression(ref builder, expressionOffset, Expr);
                    return;
                }

                // The copy path uses the plain shape offset without ShapeDataOffset.
                int shapeOffset = (int)((byte*)Shape - (byte*)baseShapePtr);
                Instructions.Write_ProgramCopy(ref builder, shapeOffset, ProgramToCopy);
                // ProgramToCopy is released right after copying, so the copy path must run at most
                // once for each info.
                ProgramToCopy.FreeMemory(allocationContext);
            }
        }
    }

    public ref partial struct Reader {

        public Position Pos => this.Internal.Pos;
        /// <summary>
        /// The end of the text also counts as a statement end, alongside ';' and a newline.
        /// </summary>
        public bool CurrentIsEndOfStatement => Pos.Index >= this.Text.Length || Current == ';' || Current == '\n';
        public bool IsAtEndOfFile => Pos.Index >= this.Text.Length;

        /// <summary>
        /// Walks the active macro stack from First through Next and compares macro pointers, not
        /// names.
        /// </summary>
        public unsafe bool IsInMacro(Macro* macro) {
            for (var node = CurrentMacroStack.First; node != null; node = node->Next)
                if (node->Value == macro)
                    return true;
            return false;
        }

        /// <summary>
        /// Joins the names on the macro stack from First onward with " &gt; ", e.g. "outer &gt;
        /// inner". The returned view lives in the scratch arena.
        /// </summary>
        public unsafe View<char> GetMacroStackString() {
            var result = ScratchArena.GetScratchList<char>();
            for (var node = CurrentMacroStack.First; node != null; node = node->Next) {
                if (result.Count > 0) {
                    result.PushArray(" > ".AsSpan());
                }
                result.PushArray(node->Value->Name.AsSpan());
            }
            return result.GetValues();
        }

        /// <summary>
        /// Throws NotImplementedException for any source kind other than a resource identifier or
        /// an in-memory string.
        /// </summary>
        public static string GetFileName(ref TextSource source) {
            return source.Kind switch {
                TextSourceKind.ResourceIdentifier => source.ResourceIdentifier.ToString(),
                TextSourceKind.String => "In-memory string",
                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Finds the line start by subtracting the column from the location index, takes at least
        /// the column plus the reported length, then extends to the next line break. All indices
        /// are clamped to the text. The returned slice begins one character after that line start
        /// and is one character shorter than the computed length.
        /// </summary>
        private ReadOnlySpan<char> GetSourceSnippet(LocationInFile location) {
            if (Text.Length == 0) return ReadOnlySpan<char>.Empty;

            int textLength = Text.Length;

            // Clamps the computed start into [0, Text.Length], since the location may not match
            // this text.
            int lineStart = location.Index - location.StartCharacterInLine;
            if (lineStart < 0) lineStart = 0;
            else if (lineStart > textLength) lineStart = textLength;

            int maxLineLength = location.Length + location.StartCharacterInLine;
            if (maxLineLength < 0) maxLineLength = 0;

            int remainingFromLineStart = textLength - lineStart;
            if (remainingFromLineStart < 0) remainingFromLineStart = 0;

            int lengthOfLine = maxLineLength < remainingFromLineStart ? maxLineLength : remainingFromLineStart;

            // Extends past the reported range up to the next '\n' or '\r', so the snippet reaches
            // the end of the line.
            for (int i = lineStart + lengthOfLine; i < textLength; i++) {
                char c = Text[i];
                if (c == '\n' || c == '\r') break;
                lengthOfLine++;
            }

            if (lengthOfLine < 0) lengthOfLine = 0;

            // Keeps the slice inside the text after the extension.
            if (lineStart + lengthOfLine > textLength)
                lengthOfLine = textLength - lineStart;

            if (lengthOfLine <= 0) return ReadOnlySpan<char>.Empty;

            return Text.Slice(lineStart + 1, lengthOfLine - 1);
        }

        /// <summary>
        /// Logs an error that spans from the first meaningful token to the end of the statement,
        /// then restores the reader. The caller's position is unchanged and it decides how to
        /// recover.
        /// </summary>
        public void LogErrorForRestOfStatement(string error) {
            var beforeSkippingExtraCharacters = this;
            SkipToNextSemanticTokenOrFileEnd();
            var firstTokenStart = Pos;
            var extraCharacters = SkipToEndOfCurrentStatement();
            if (extraCharacters.Length > 0 && extraCharacters[^1] == ';') {
                extraCharacters = extraCharacters[..^1];
            }
            extraCharacters = extraCharacters.Trim();

            LogErrorAtPositionFromTo(error, firstTokenStart, Pos);
            // Restores the saved reader, undoing both skips above.
            this = beforeSkippingExtraCharacters;
        }

        /// <summary>
        /// These overloads only forward to LogErrorAtCurrentPositionOffset, adding a zero offset
        /// and a null details text where none is given.
        /// </summary>
        public void LogErrorAtCurrentPosition(string error, string? messageDetails, int length) => LogErrorAtCurrentPositionOffset(error, messageDetails, 0, length);
        public void LogErrorAtCurrentPosition(string error, int length) => LogErrorAtCurrentPositionOffset(error, null, 0, length);
        public void LogErrorAtCurrentPositionOffset(string error, int length) => LogErrorAtCurrentPositionOffset(error, null, 0, length);
        public void LogErrorAtCurrentPositionOffset(string error, int offset, int length) => LogErrorAtCurrentPositionOffset(error, null, offset, length);

        public void LogErrorAtPositionFromTo(string message, Position from, Position to) => LogIssueAtPositionFromTo(IssueKind.Error, message, from, to);
        public void LogErrorAtPositionFromTo(string messageTitle, string messageDetails, Position from, Position to) => LogIssueAtPositionFromTo(IssueKind.Error, messageTitle, messageDetails, from, to);

        public void LogIssueAtPositionFromTo(IssueKind kind, string message, Position from, Position to) {
            var startIndex = Min(from.Index, to.Index);
            var endIndex = Max(from.Index, to.Index);
            var startLine = Min(from.Line, to.Line);
            var lineStart = Min(from.IndexOfLastLineStart, to.IndexOfLastLineStart);

            var characterInLine = startIndex - lineStart;

            LogIssue(kind, message, new() {
                Index = startIndex,
                Length = endIndex - startIndex,
                StartLine = startLine,
                StartCharacterInLine = characterInLine,
            });
        }

        /// <summary>
        /// Same normalization as the overload above, but it passes a separate title and details to
        /// LogIssue.
        /// </summary>
        public void LogIssueAtPositionFromTo(IssueKind kind, string messageTitle, string messageDetails, Position from, Position to) {
            var startIndex = Min(from.Index, to.Index);
            var endIndex = Max(from.Index, to.Index);
            var startLine = Min(from.Line, to.Line);
            var lineStart = Min(from.IndexOfLastLineStart, to.IndexOfLastLineStart);

            var characterInLine = startIndex - lineStart;

            LogIssue(kind, messageTitle, messageDetails, new() {
                Index = startIndex,
                Length = endIndex - startIndex,
                StartLine = startLine,
                StartCharacterInLine = characterInLine,
            });
        }

        /// <summary>
        /// Sends the program to the innermost open scope: the active modifier if it has data,
        /// otherwise the current style. There is no style-sheet fallback, so CurrentStyle must be
        /// set when no modifier is active.
        /// </summary>
        public unsafe void CurrentScope_SetPropertyProgram(StyleFlags property, StyleVariableDataType expressionType, ref StyleProgram program) {
            if (CurrentModifier.DataPtr != null) {
                CurrentModifier.DataPtr->SetPropertyProgram(property, expressionType, ref program);
                return;
            }

            CurrentStyle->SetPropertyProgram(property, expressionType, ref program);
        }

        /// <summary>
        /// Clears in the same scope that CurrentScope_SetPropertyProgram would write to.
        /// </summary>
        public unsafe void CurrentScope_ClearPropertyProgram(StyleFlags property) {
            if (CurrentModifier.DataPtr != null) {
                CurrentModifier.DataPtr->ClearPropertyProgram(property);
                return;
            }

            CurrentStyle->ClearPropertyProgram(property);
        }

        /// <summary>
        /// Tries to retrieve the variable from either the current modifier, style or stylesheet, and if not, tries from base styles.
        /// </summary>
        public unsafe bool TryGetVariable(TagId identifier, out StyleVariableData* variable, VariableLookupScope allowGetFromScopes) {
            // Lookup order is the modifier, the current style, the base of a sub-style, then the
            // style sheet. Each step is taken only when its flag is in allowGetFromScopes.
            if (allowGetFromScopes.HasFlag(VariableLookupScope.Modifier) && CurrentModifier.DataPtr != null && CurrentModifier.Variables.TryGetVariable(identifier, out variable))
                return true;

            bool canGetFromStyle = allowGetFromScopes.HasFlag(VariableLookupScope.Style);

            // We allow for attempted retrieval from bases if we fail to get
            if (canGetFromStyle && CurrentStyle != null && CurrentStyle->Variables.TryGetVariable(identifier, out variable))
                return true;

            // Only one level of base style is searched, and only when the current style is a
            // sub-style.
            if (canGetFromStyle && CurrentStyle != null && CurrentStyle->IsSubStyle && CurrentStyle->BaseStyle->Variables.TryGetVariable(identifier, out variable))
                return true;

            // The style-sheet lookup is the last step, so its result is returned directly, whether
            // it succeeds or fails.
            if (allowGetFromScopes.HasFlag(VariableLookupScope.StyleSheet))
                return StyleSheet.DataPtr->Variables.TryGetVariable(identifier, out variable);

            // Reached only when the StyleSheet flag is absent and no earlier scope matched.
            variable = null;
            return false;
        }

        /// <summary>
        /// Registers in the innermost scope, in the order modifier, style, style sheet, and tags
        /// the variable with the matching source.
        /// </summary>
        public unsafe bool CurrentScope_TryRegisterVariable(TagId identifier, StyleVariableDataType type, out StyleVariableData* variable) {
            if (CurrentModifier.DataPtr != null)
                return CurrentModifier.Variables.TryRegisterVariable(identifier, type, StyleVariableSource.Modifier, AllocationContext, out variable);

            if (CurrentStyle != null)
                return CurrentStyle->Variables.TryRegisterVariable(identifier, type, StyleVariableSource.Style, AllocationContext, out variable);

            return StyleSheet.DataPtr->Variables.TryRegisterVariable(identifier, type, StyleVariableSource.StyleSheet, AllocationContext, out variable);
        }

        /// <summary>
        /// Tries "anon-shape-1", "anon-shape-2" and so on until no shape of that name exists in the
        /// current modifier or style. Each attempt pushes a new name onto the scratch arena.
        /// </summary>
        public unsafe ReadOnlySpan<char> CurrentScope_GetNextAnonymousShapeName() {
            int i = 1; // Technically if you hit the unbounded number limit, you'd also hit the stack/memory limit before this, so i'm just going to leave it as an unchecked int
            ReadOnlySpan<char> name;
            do {
                name = BuildAnonymousName("anon-shape-".AsSpan(), i++);
            } while (FindShape_InCurrentModifierOrStyle(name) != null);
            return name;
        }

        /// <summary>
        /// Same search as for shapes, but checks effect-group names with the "anon-effect-" prefix.
        /// </summary>
        public unsafe ReadOnlySpan<char> CurrentScope_GetNextAnonymousEffectName() {
            int i = 1; // Technically if you hit the unbounded number limit, you'd also hit the stack/memory limit before this, so i'm just going to leave it as an unchecked int
            ReadOnlySpan<char> name;
            do {
                name = BuildAnonymousName("anon-effect-".AsSpan(), i++);
            } while (FindEffectGroup_InCurrentModifierOrStyle(name) != null);
            return name;
        }

        /// <summary>
        /// Counts the decimal digits of number, then fills them in from the end of a scratch array
        /// placed after the prefix. For example, the 11-character prefix "anon-shape-" with 42
        /// gives a 13-character array: '2' goes at index 12 and '4' at index 11.
        /// </summary>
        public ReadOnlySpan<char> BuildAnonymousName(ReadOnlySpan<char> prefix, int number) {
            int digits = 1;
            for (int tmp = number; tmp >= 10; tmp /= 10) {
                digits++;
            }

            var name = ScratchArena.PushArray<char>(prefix.Length + digits);
            var span = name.AsSpan();

            prefix.CopyTo(span);

            for (int i = span.Length - 1; i >= prefix.Length; i--) {
                span[i] = (char)('0' + (number % 10)); // Should be not out of memory bounds due to ^
                number /= 10;
            }

            return span;
        }

        /// <summary>
        /// Stores the built shape in the active modifier if there is one, otherwise in the current
        /// style. The scratch arena is passed by ref so it can be used while the shape is stored.
        /// </summary>
        public unsafe StyleShape* CurrentScope_SetShape(ReadOnlySpan<char> name, in Parser.ShapeBuilder shapeBuilder) {
            if (CurrentModifier.DataPtr != null) {
                return CurrentModifier.Shapes.SetShapeFromBuilder(name, ref ScratchArena, in shapeBuilder, AllocationContext);
            }
            return CurrentStyle->Shapes.SetShapeFromBuilder(name, ref ScratchArena, in shapeBuilder, AllocationContext);
        }

        /// <summary>
        /// Allocates a new string from the current position to the end of the text.
        /// </summary>
        public string Remaining => Text.Slice(Pos.Index).ToString();

        public char Current => Peek(0);

        /// <summary>
        /// Moves the reader only when the index changes, and then resets the cached semantic-token
        /// distance, which is tied to the old index. A position with the same index but different
        /// line data is ignored.
        /// </summary>
        public void SetPos(Position pos) {
            if (pos.Index != Internal.Pos.Index) {
                Internal.Pos = pos;
                IndexOfCachedSemanticTokenDistance = -1;
            }
        }

        /// <summary>
        /// Scans an optional '-', one or more digits and an optional fraction, then parses that
        /// span with invariant-culture float rules. A digit must come first, so ".5" is rejected.
        /// Exponents are not scanned, so "1e3" reads 1 and leaves "e3". The reader advances only on
        /// success.
        /// </summary>
        public bool ReadFloatValue(out float value) {
            int offset = 0;
            if (Peek(offset) == '-') offset++;
            if (!char.IsDigit(Peek(offset))) {
                value = default;
                return false;
            }
            while (char.IsDigit(Peek(offset)))
                offset++;
            if (Peek(offset) == '.') {
                offset++;
                while (char.IsDigit(Peek(offset)))
                    offset++;
            }

            // Parsing uses the invariant culture's float format.
            if (!float.TryParse(Text.Slice(Pos.Index, offset), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
                value = default;
                return false;
            }

            Advance(offset);
            return true;
        }

        /// <summary>
        /// Matches str against the text at the current position, case-insensitively on the text
        /// side only. Text characters are lowercased before comparing, so str must itself be
        /// lowercase to match letters. The reader advances past str only on a full match; a string
        /// that would run past the end fails at once.
        /// </summary>
        public bool Eat(string str) {
            if (Text.Length < Pos.Index + str.Length) return false;
            for (int i = 0; i < str.Length; ++i) {
                if (Char.ToLower(Text[Pos.Index + i]) != str[i]) return false;
            }
            Advance(str.Length);
            return true;
        }

        /// <summary>
        /// Tests the character at the current position without advancing.
        /// </summary>
        public bool Peek(char c) => this.Current == c;
    }
}
