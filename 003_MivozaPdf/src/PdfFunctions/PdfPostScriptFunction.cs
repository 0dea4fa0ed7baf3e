/*
 * Evaluates a PDF type 4 (PostScript calculator) function by parsing the stream body once into a
 * flat token list and running that list on an operand stack for each call. CopyMenuItem reads the
 * decoded stream through ResourceTree and ParseProcedure. ParseProcedure turns numbers into Number
 * tokens and keywords into indexes into Operators, and gives each nested procedure followed by if
 * or ifelse a four-token header of jump offsets. Calculate clamps the inputs to Domain, pushes
 * them, runs Execute from token 0, then pops the outputs and clamps them to Range. OperandStack
 * keeps numbers and booleans in parallel lists with a type tag per entry.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Represents PDF PostScript function.
    /// </summary>
    public class PdfPostScriptFunction : PdfFunction
    {
        #region fields

        /// <summary>
        /// The parsed program shared by every Calculate call. It is null until CopyMenuItem first
        /// runs and is kept as is after that, so a later PostScript assignment does not parse
        /// again.
        /// </summary>
        private List<PostScriptToken> tokens;

        #endregion

        #region constructor

        /// <summary>
        /// Used for an existing function: the token list is parsed at once from the stream behind
        /// GenerateBitmap.
        /// </summary>
        internal PdfPostScriptFunction(PdfCosDictionary function)
            : base(function)
        {
            CopyMenuItem();
        }

        /// <summary>
        /// Create new instance of the PdfPostScriptFunction class.
        /// </summary>
        public PdfPostScriptFunction()
            : base(new PdfCosStream()) 
        {
            // Marks the new stream as FunctionType 4; the stream has no program until PostScript
            // is set.
            this.GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(4);
        }

        /// <summary>
        /// Create new instance of the PdfPostScriptFunction class.
        /// </summary>
        /// <param name="postScript">The value of the PostScript property.</param>
        public PdfPostScriptFunction(byte[] postScript)
            : this()
        {
            // The assignment refuses null. The program is not parsed here but on the first
            // Calculate, through CopyMenuItem.
            PostScript = postScript;
            GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(4);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets PostScript function stream.
        /// </summary>
        public byte[] PostScript
        {
            // Returns the stream's Stream bytes, while parsing reads DecodedStream of the same
            // object.
            get
            {
                return (this.GenerateBitmap as PdfCosStream).Stream;
            }
            set
            {
                // Null raises ArgumentNullException naming Stream; an empty array is accepted.
                if (value == null)
                {
                    throw new ArgumentNullException("Stream", "Stream cannot be null.");
                }

                (this.GenerateBitmap as PdfCosStream).Stream = value;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Builds the token list only on the first call, and later calls return at once. The
        /// ParseProcedure result is not checked, so tokens added before a parse stops with false
        /// stay in the list and are run as they are.
        /// </summary>
        internal void CopyMenuItem()
        {
            if (this.tokens == null)
            {
                this.tokens = new List<PostScriptToken>();
                // Scratch space that ResourceTree.OpenStream fills with each token's text;
                // ParseProcedure reads as many bytes from it as the count OpenStream returns.
                var buffer = new byte[64];

                var reader = new ResourceTree((this.GenerateBitmap as PdfCosStream).DecodedStream);
                ParseProcedure(reader, buffer);
            }
        }
        /// <summary>
        /// Calculates values using the function.
        /// </summary>
        /// <param name="input">Input values.</param>
        /// <returns>Output values.</returns>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override double[] Calculate(double[] input)
        {
            // A fresh stack for each call, so no operands carry over between evaluations.
            OperandStack stack = new OperandStack();

            int m, num;
            double value;
            // AllocateDrive gives how many inputs are read and DetachAspect how many outputs are
            // returned; Domain and Range hold a min/max pair for each.
            int inputCount = this.AllocateDrive;
            int outputCount = this.DetachAspect;

            double[] output = new double[outputCount];

            double[] domain = this.Domain;
            double[] range = this.Range; ;

            for (m = 0; m < inputCount; m++)
            {
                // Clamps input m to its Domain pair at [2m] and [2m+1]: with a domain of 0..1, 1.5
                // is pushed as 1 and -0.2 as 0. Inputs are pushed in order, so the last input ends
                // on top.
                value = input[m] > domain[2 * m + 1] ? domain[2 * m + 1] : input[m] < domain[2 * m] ? domain[2 * m] : input[m];
                stack.PushNumber(value);
            }
            // Parsing must be done before Execute; for an instance built from bytes, this is where
            // it first happens.
            this.CopyMenuItem();
            // Runs from token 0. Reserved header slots that keep Type None are passed over by
            // Execute.
            this.Execute(stack, 0);

            // The last output sits on top of the stack, so outputs are filled from the end. A
            // stack that is already empty gives 0 from PopNumber before the clamp.
            for (num = outputCount - 1; num >= 0; num--)
            {
                value = stack.PopNumber();
                // Clamps output num to its Range pair at [2num] and [2num+1], e.g. a range of 0..1
                // turns 1.2 into 1.
                output[num] = value > range[2 * num + 1] ? range[2 * num + 1] : value < range[2 * num] ? range[2 * num] : value;
            }
            return output;
        }

        /// <summary>
        /// Reads tokens until a messageLength kind closes the current procedure, which appends a
        /// return operator and gives true. End of input, a managerEnabled token, an unknown keyword
        /// or any other kind stops the loop with false. Nested procedures are parsed by recursive
        /// calls that append to the same list, so the list stays flat and procedures are reached by
        /// offset.
        /// </summary>
        private bool ParseProcedure(ResourceTree reader, byte[] buffer)
        {
            bool value = true;
            int index = 0;
            DialogManager tokenKind = DialogManager.parentCategory;
            PostScriptToken token = null;
            int count = -1;
            int num2 = -1;
            int num3 = -1;
            while (value)
            {
                // A negative result means no further token could be read; otherwise it is the
                // length of the token text in buffer.
                index = reader.OpenStream(buffer, out tokenKind);
                if (index < 0)
                {
                    value = false;
                    break;
                }
                double number;
                string keyword;
                string str2;
                int num5;
                DialogManager currentKind = tokenKind;

                switch (currentKind)
                {
                    // Stops parsing with false without appending a token.
                    case DialogManager.managerEnabled:
                        value = false;
                        break;

                    case DialogManager.currentUserData:
                    case DialogManager.nameID:
                        // Both number kinds are parsed from the token bytes into a single Number
                        // token.
                        number = Component.CheckView(buffer, 0, index);
                        token = new PostScriptToken(TokenType.Number, number);
                        this.tokens.Add(token);
                        break;

                    case DialogManager.activeLock:
                        // A nested procedure starts here. Four placeholder tokens are reserved at
                        // count for the operator and up to three offsets, because the if or ifelse
                        // keyword is known only after the procedures are parsed. num2 is where the
                        // first procedure's tokens begin.
                        count = this.tokens.Count;
                        num3 = -1;

                        this.tokens.Add(new PostScriptToken());
                        this.tokens.Add(new PostScriptToken());
                        this.tokens.Add(new PostScriptToken());
                        this.tokens.Add(new PostScriptToken());
                        num2 = this.tokens.Count;

                        value = ParseProcedure(reader, buffer);
                        if (!value)
                        {
                            break;
                        }

                        // After the first procedure comes either a second procedure (the ifelse
                        // form) or the keyword.
                        index = reader.OpenStream(buffer, out tokenKind);
                        if (index < 0)
                        {
                            value = false;
                            break;
                        }
                        if (tokenKind == DialogManager.activeLock)
                        {
                            // num3 marks where the second procedure begins; it stays -1 when only
                            // one procedure comes before the keyword.
                            num3 = this.tokens.Count;
                            value = ParseProcedure(reader, buffer);
                            if (!value)
                            {
                                break;
                            }

                            index = reader.OpenStream(buffer, out tokenKind);
                            if (index < 0)
                            {
                                value = false;
                                break;
                            }
                        }
                        // Anything other than a keyword after the procedures makes the parse fail.
                        if (tokenKind != DialogManager.activeUri)
                        {
                            value = false;
                            break;
                        }
                        keyword = ReferenceService.BatchBuildView.OpenStream(buffer, 0, index);
                        // if takes exactly one procedure. Slot count gets the operator, count+2
                        // the procedure start, and count+3 the token index just past it, where
                        // execution resumes. Slot count+1 stays None.
                        if (keyword == "if")
                        {
                            if (num3 >= 0)
                            {
                                value = false;
                            }
                            else
                            {
                                this.tokens[count].Type = TokenType.Operator;

                                this.tokens[count].Value = Array.IndexOf<string>(Operators, "if");
                                this.tokens[count + 2].Type = TokenType.Offset;
                                this.tokens[count + 2].Value = num2;
                                this.tokens[count + 3].Type = TokenType.Offset;
                                this.tokens[count + 3].Value = this.tokens.Count;
                            }
                        }
                        else if (keyword == "ifelse")
                        {
                            // ifelse needs two procedures. Tracing 0.5 gt { 1 } { 0 } ifelse with
                            // its first two tokens at 4 and 5: the header takes 6..9, { 1 }
                            // becomes tokens 10-11 with its return, and { 0 } becomes 12-13. Slot
                            // 7 then holds 12 for the false branch, slot 8 holds 10 for the true
                            // branch, and slot 9 holds 14.
                            if (num3 < 0)
                            {
                                value = false;
                            }
                            else
                            {
                                this.tokens[count].Type = TokenType.Operator;

                                this.tokens[count].Value = Array.IndexOf<string>(Operators, "ifelse");
                                this.tokens[count + 1].Type = TokenType.Offset;
                                this.tokens[count + 1].Value = num3;
                                this.tokens[count + 2].Type = TokenType.Offset;
                                this.tokens[count + 2].Value = num2;
                                this.tokens[count + 3].Type = TokenType.Offset;
                                this.tokens[count + 3].Value = this.tokens.Count;
                            }
                        }
                        else
                        {
                            value = false;
                        }
                        break;

                    case DialogManager.messageLength:
                        // Closing a procedure appends a return operator, which later ends the
                        // nested Execute call for a branch, and reports success to the caller.
                        token = new PostScriptToken();
                        token.Type = TokenType.Operator;
                        token.Value = Array.IndexOf<string>(Operators, "return");
                        this.tokens.Add(token);

                        return true;

                    case DialogManager.activeUri:
                        str2 = ReferenceService.BatchBuildView.OpenStream(buffer, 0, index);
                        // An operator token stores its keyword's position in Operators; a name not
                        // in the table makes the parse fail.
                        num5 = Array.IndexOf<string>(Operators, str2);
                        if (num5 < 0)
                        {
                            value = false;
                        }
                        else
                        {
                            token = new PostScriptToken(TokenType.Operator, (double)num5);
                            this.tokens.Add(token);
                        }
                        break;

                    default:
                        value = false;
                        break;


                }
            }
            // False for any stop other than a procedure close, which includes reaching end of
            // input at the outermost level.
            return value;
        }
        /// <summary>
        /// The keyword table. An operator token's Value is a position here, and Execute maps the
        /// name back to a case number through childOptions, so these positions must match the
        /// dictionary values.
        /// </summary>
        private static string[] Operators = new string[]
		{
			"abs",
			"add",
			"and",
			"atan",
			"bitshift",
			"ceiling",
			"copy",
			"cos",
			"cvi",
			"cvr",
			"div",
			"dup",
			"eq",
			"exch",
			"exp",
			"false",
			"floor",
			"ge",
			"gt",
			"idiv",
			"index",
			"le",
			"ln",
			"log",
			"lt",
			"mod",
			"mul",
			"ne",
			"neg",
			"not",
			"or",
			"pop",
			"roll",
			"round",
			"sin",
			"sqrt",
			"sub",
			"true",
			"truncate",
			"xor",
			"if",
			"ifelse",
			"return"
		};
		/// <summary>
		/// Interprets tokens from start until the list ends or a return operator is reached. Number
		/// tokens are pushed, while tokens of type None or Offset do nothing, so execution passes
		/// over unfilled header slots. For if and ifelse it recurses into the chosen procedure and
		/// then jumps past the procedures.
		/// </summary>
		private void Execute(OperandStack stack, int start)
        {
            int int1 = 0;
            int int2 = 0;
            double num1 = 0.0;
            double num2 = 0.0;
            bool bool1 = true;
            bool bool2 = true;
			for (int i = start; i < this.tokens.Count; i++)
			{
				string name;
				switch (this.tokens[i].Type)
				{
				case PdfPostScriptFunction.TokenType.Number:
					stack.PushNumber(this.tokens[i].Value);
					break;
				case PdfPostScriptFunction.TokenType.Operator:
					name = PdfPostScriptFunction.Operators[(int)this.tokens[i].Value];
					string operatorName;
					if ((operatorName = name) != null)
					{
                        // The name-to-case map is built on first use and kept in the static
                        // ToolboxAttribute.childOptions; its values equal the positions in
                        // Operators.
                        if (ToolboxAttribute.childOptions == null)
                        {
                            var dictionary = new System.Collections.Generic.Dictionary<string, int>(43)
                            {
                                {
                                    "abs",
				                    0
                                },
                                {
                                    "add",
				                    1
                                },
                                {
                                    "and",
				                    2
                                },
                                {
                                    "atan",
				                    3
                                },
				                {
					                "bitshift",
					                4
				                },
				                {
					                "ceiling",
					                5
				                },
				                {
					                "copy",
					                6
				                },
				                {
					                "cos",
					                7
				                },
				                {
					                "cvi",
					                8
				                },
				                {
					                "cvr",
					                9
				                },
				                {
					                "div",
					                10
				                },
				                {
					                "dup",
					                11
				                },
				                {
					                "eq",
					                12
				                },
				                {
					                "exch",
					                13
				                },
				                {
					                "exp",
					                14
				                },
				                {
					                "false",
					                15
				                },
				                {
					                "floor",
					                16
				                },
				                {
					                "ge",
					                17
				                },
				                {
					                "gt",
					                18
				                },
				                {
					                "idiv",
					                19
				                },
				                {
					                "index",
					                20
				                },
				                {
					                "le",
					                21
				                },
				                {
					                "ln",
					                22
				                },
				                {
					                "log",
					                23
				                },
				                {
					                "lt",
					                24
				                },
				                {
					                "mod",
					                25
				                },
				                {
					                "mul",
					                26
				                },
				                {
					                "ne",
					                27
				                },
				                {
					                "neg",
					                28
				                },
				                {
					                "not",
					                29
				                },
				                {
					                "or",
					                30
				                },
				                {
					                "pop",
					                31
				                },
				                {
					                "roll",
					                32
				                },
				                {
					                "round",
					                33
				                },
				                {
					                "sin",
					                34
				                },
				                {
					                "sqrt",
					                35
				                },
				                {
					                "sub",
					                36
				                },
				                {
					                "true",
					                37
				                },
				                {
					                "truncate",
					                38
				                },
				                {
					                "xor",
					                39
				                },
				                {
					                "if",
					                40
				                },
				                {
					                "ifelse",
					                41
				                },
				                {
					                "return",
					                42
				                }
			                };
                            ToolboxAttribute.childOptions = dictionary;
                        }
                        int num;
                        // A name missing from the map is passed over without touching the stack.
                        if (ToolboxAttribute.childOptions.TryGetValue(operatorName,out num))
						{
							switch (num)
							{
							case 0:
								stack.PushNumber(Math.Abs(stack.PopNumber()));
								break;
							case 1:
								num1 = stack.PopNumber();
								num2 = stack.PopNumber();
								stack.PushNumber(num1 + num2);
								break;
							case 2:
								// and, or and xor check only the top entry's tag. A boolean on top
								// gives a logical result; otherwise both operands are cast to int
								// and combined bitwise, e.g. 12 10 and gives 8.
								if (stack.IsBooleanOnTop)
								{
									bool1 = stack.PopBoolean();
									bool2 = stack.PopBoolean();
									stack.PushBoolean(bool1 && bool2);
								}
								else
								{
									int1 = (int)stack.PopNumber();
									int2 = (int)stack.PopNumber();
									stack.PushNumber(int1 & int2);
								}
								break;
							case 3:
								// The first pop is the denominator. The Atan2 angle is converted
								// to degrees and moved into 0..360, so -1 0 atan gives 270.
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								num1 = Math.Atan2(num1, num2) * 180.0 / 3.1415926535897931;
								if (num1 < 0.0)
								{
									num1 += 360.0;
								}
								stack.PushNumber(num1);
								break;
							case 4:
								int2 = (int)stack.PopNumber();
								int1 = (int)stack.PopNumber();
								// A positive count shifts left. A negative count shifts right by
								// its magnitude with the value taken as unsigned, so 8 -2 bitshift
								// gives 2 and -1 -28 gives 15.
								if (int2 > 0)
								{
									stack.PushNumber(int1 << int2);
								}
								else if (int2 < 0)
								{
									stack.PushNumber((uint)int1 >> -int2);
								}
								else
								{
									stack.PushNumber(int1);
								}
								break;
							case 5:
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Ceiling(num1));
								break;
							case 6:
								// copy pops n and repeats the top n entries along with their tags.
								stack.Copy();
								break;
							case 7:
								num1 = stack.PopNumber();
								// sin and cos take degrees, so 60 cos gives about 0.5.
								stack.PushNumber(Math.Cos(num1 * 3.1415926535897931 / 180.0));
								break;
							case 8:
								// cvi and truncate cut toward zero through the int cast, so -2.7
								// becomes -2; cvr pushes its operand back unchanged.
								stack.PushNumber((int)stack.PopNumber());
								break;
							case 9:
								stack.PushNumber(stack.PopNumber());
								break;
							case 10:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								// div works on doubles, so a zero divisor yields an infinity or
								// NaN rather than an exception.
								stack.PushNumber(num1 / num2);
								break;
							case 11:
								stack.Dup();
								break;
							case 12:
								// Comparisons pop the right-hand operand first and push a boolean
								// tagged None.
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushBoolean(num1 == num2);
								break;
							case 13:
								stack.Exch();
								break;
							case 14:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Pow(num1, num2));
								break;
							case 15:
								stack.PushBoolean(false);
								break;
							case 16:
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Floor(num1));
								break;
							case 17:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushBoolean(num1 >= num2);
								break;
							case 18:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushBoolean(num1 > num2);
								break;
							case 19:
								// idiv and mod cast both operands to int, so 7.9 2 idiv gives 3; a
								// zero divisor makes the int division throw DivideByZeroException.
								int2 = (int)stack.PopNumber();
								int1 = (int)stack.PopNumber();
								stack.PushNumber(int1 / int2);
								break;
							case 20:
								stack.Index();
								break;
							case 21:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushBoolean(num1 <= num2);
								break;
							case 22:
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Log(num1));
								break;
							case 23:
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Log10(num1));
								break;
							case 24:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushBoolean(num1 < num2);
								break;
							case 25:
								int2 = (int)stack.PopNumber();
								int1 = (int)stack.PopNumber();
								stack.PushNumber(int1 % int2);
								break;
							case 26:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushNumber(num1 * num2);
								break;
							case 27:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushBoolean(num1 != num2);
								break;
							case 28:
								num1 = stack.PopNumber();
								stack.PushNumber(-num1);
								break;
							case 29:
								if (stack.IsBooleanOnTop)
								{
									bool1 = stack.PopBoolean();
									stack.PushBoolean(!bool1);
								}
								else
								{
									int1 = (int)stack.PopNumber();
									stack.PushNumber(~int1);
								}
								break;
							case 30:
								if (stack.IsBooleanOnTop)
								{
									bool1 = stack.PopBoolean();
									bool2 = stack.PopBoolean();
									stack.PushBoolean(bool1 || bool2);
								}
								else
								{
									int1 = (int)stack.PopNumber();
									int2 = (int)stack.PopNumber();
									stack.PushNumber(int1 | int2);
								}
								break;
							case 31:
								stack.PopNumber();
								break;
							case 32:
								int2 = (int)stack.PopNumber();
								int1 = (int)stack.PopNumber();
								stack.Roll(int1, int2);
								break;
							case 33:
								num1 = stack.PopNumber();
								// Math.Round rounds halves to even by default, so 2.5 gives 2 and
								// 3.5 gives 4.
								stack.PushNumber(Math.Round(num1));
								break;
							case 34:
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Sin(num1 * 3.1415926535897931 / 180.0));
								break;
							case 35:
								num1 = stack.PopNumber();
								stack.PushNumber(Math.Sqrt(num1));
								break;
							case 36:
								num2 = stack.PopNumber();
								num1 = stack.PopNumber();
								stack.PushNumber(num1 - num2);
								break;
							case 37:
								stack.PushBoolean(true);
								break;
							case 38:
								num1 = stack.PopNumber();
								stack.PushNumber((int)num1);
								break;
							case 39:
								if (stack.IsBooleanOnTop)
								{
									bool1 = stack.PopBoolean();
									bool2 = stack.PopBoolean();
									stack.PushBoolean(bool1 ^ bool2);
								}
								else
								{
									int1 = (int)stack.PopNumber();
									int2 = (int)stack.PopNumber();
									stack.PushNumber(int1 ^ int2);
								}
								break;
							case 40:
								// The boolean was left by the tokens before the header. The
								// procedure runs only when it is true, and i is then set so the
								// loop continues at the offset in slot i+3.
								bool1 = stack.PopBoolean();
								if (bool1)
								{
									this.Execute(stack, (int)this.tokens[i + 2].Value);
								}
								i = (int)this.tokens[i + 3].Value - 1;
								break;
							case 41:
								// Runs the first procedure (slot i+2) on true and the second (slot
								// i+1) on false; each nested call stops at that procedure's return
								// token.
								bool1 = stack.PopBoolean();
								if (bool1)
								{
									this.Execute(stack, (int)this.tokens[i + 2].Value);
								}
								else
								{
									this.Execute(stack, (int)this.tokens[i + 1].Value);
								}
								i = (int)this.tokens[i + 3].Value - 1;
								break;
							case 42:
								// Ends only this Execute call. Inside a branch it hands control
								// back to the caller, which then jumps past the procedures.
								return;
							}
						}
					}
					break;
				}
			}
		}

        #endregion

        #region classes

        /// <summary>
        /// One parsed entry: a number, an operator index into Operators, or a position in the token
        /// list. The parameterless constructor gives a Type None placeholder with Value 0, which
        /// ParseProcedure may fill in later.
        /// </summary>
        private class PostScriptToken
        {
            #region fields

            private PdfPostScriptFunction.TokenType type;
            private double value;

            #endregion

            #region constructor

            internal PostScriptToken()
            {}

            internal PostScriptToken(PdfPostScriptFunction.TokenType type, double value)
            {
                this.type = type;
                this.value = value;
            }

            #endregion

            #region methods

            /// <summary>
            /// Joins type and value with a colon, e.g. Number:0.5.
            /// </summary>
            public virtual string ToDisplayString()
            {
                return string.Format("{0}:{1}", this.type, this.value);
            }

            #endregion

            #region properties

            internal PdfPostScriptFunction.TokenType Type
            {
                get
                {
                    return this.type;
                }
                set
                {
                    this.type = value;
                }
            }

            internal double Value
            {
                get
                {
                    return this.value;
                }
                set
                {
                    this.value = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// A stack of doubles with a parallel list of type tags: Number for numbers, and None (0)
        /// for booleans stored as 1 or 0. count always equals the length of both lists, and every
        /// operation updates all three together.
        /// </summary>
        private class OperandStack
        {
            #region fields

            private List<double> values;
            private List<byte> types;
            private int count;

            #endregion

            #region constructor

            internal OperandStack()
            {
                this.values = new List<double>();
                this.types = new List<byte>();
                this.count = 0;
            }

            #endregion

            #region internal methods

            internal void PushNumber(double value)
            {
                this.values.Add(value);
                this.types.Add((byte)PdfPostScriptFunction.TokenType.Number);
                this.count++;
            }

            internal void PushBoolean(bool value)
            {
                this.values.Add(value ? 1 : 0);
                this.types.Add((byte)PdfPostScriptFunction.TokenType.None);
                this.count++;
            }

            internal double PopNumber()
            {
                if (this.count <= 0)
                {
                    // An empty stack yields 0 instead of throwing, so a program short of operands
                    // reads the missing ones as 0.
                    return (double)PdfPostScriptFunction.TokenType.None;
                }

                double value = this.values[this.count - 1];
                this.values.RemoveAt(this.count - 1);
                this.types.RemoveAt(this.count - 1);
                this.count--;
                return value;
            }

            /// <summary>
            /// Leaves an empty stack unchanged.
            /// </summary>
            internal void Dup()
            {
                if (this.count <= 0)
                {
                    return;
                }

                this.values.Add(this.values[this.count - 1]);
                this.types.Add(this.types[this.count - 1]);
                this.count++;
            }

            /// <summary>
            /// Swaps both value and tag of the top two entries; with fewer than two entries,
            /// nothing changes.
            /// </summary>
            internal void Exch()
            {
                if (this.count <= 1)
                {
                    return;
                }

                double value = this.values[this.count - 1];
                double value2 = this.values[this.count - 2];
                this.values[this.count - 1] = value2;
                this.values[this.count - 2] = value;
                byte value3 = this.types[this.count - 1];
                byte value4 = this.types[this.count - 2];
                this.types[this.count - 1] = value4;
                this.types[this.count - 2] = value3;
            }

            /// <summary>
            /// Pops n and pushes a copy of the entry n places below the top: with [a b c], 0 index
            /// copies c and 2 index copies a. An n outside 0..count-1 leaves the stack with only n
            /// removed.
            /// </summary>
            internal void Index()
            {
                int num = (int)PopNumber();
                if (num < 0 || num >= this.count)
                {
                    return;
                }

                this.values.Add(this.values[this.count - num - 1]);
                this.types.Add(this.types[this.count - num - 1]);
                this.count++;
            }

            /// <summary>
            /// Pops n, then appends the top n entries in their order, so [a b c] with 2 copy
            /// becomes [a b c b c]. If n is 0 or less, or larger than the stack, nothing is pushed
            /// after the pop.
            /// </summary>
            internal void Copy()
            {
                int num = (int)PopNumber();
                if (num <= 0 || num > this.values.Count)
                {
                    return;
                }

                int num1 = this.values.Count - num;
                for (int i = 0; i < num; i++)
                {
                    double d = this.values[num1 + i];
                    byte b = this.types[num1 + i];
                    this.values.Add(this.values[num1 + i]);
                    this.types.Add(this.types[num1 + i]);
                    this.count++;
                }
            }

            /// <summary>
            /// Reads any entry as a boolean that is true only when its value is above 0, so a
            /// number 2 counts as true and -1 as false; an empty stack gives false.
            /// </summary>
            internal bool PopBoolean()
            {
                if (this.count <= 0)
                {
                    return false;
                }
                double value = this.values[this.count - 1];
                this.values.RemoveAt(this.count - 1);
                this.types.RemoveAt(this.count - 1);
                this.count--;
                return value > 0.0;
            }

            #endregion

            #region properties

            /// <summary>
            /// True when the top tag is 0, the None tag that PushBoolean uses; false on an empty
            /// stack.
            /// </summary>
            internal bool IsBooleanOnTop
            {
                get
                {
                    if (this.count <= 0)
                    {
                        return false;
                    }

                    return this.types[this.count - 1] == 0;
                }
            }

            #endregion

            #region private methods

            /// <summary>
            /// Rotates the top n entries j steps toward the top, so [a b c] with n 3 and j 1
            /// becomes [c a b]. n is capped at the stack size and j is taken modulo n. A negative j
            /// becomes n minus its remainder, so j -1 gives two steps and [b c a]. Each step lifts
            /// the top entry down to the bottom of the n and shifts the others up one place.
            /// </summary>
            internal void Roll(int n, int j)
            {
                if (n <= 0)
                {
                    return;
                }
                if (n > this.values.Count)
                {
                    n = this.values.Count;
                }
                if (n == 0)
                {
                    return;
                }
                if (j >= 0)
                {
                    j %= n;
                }
                else
                {
                    j = -j % n;
                    if (j != 0)
                    {
                        j = n - j;
                    }
                }

                for (int i = 0; i < j; i++)
                {
                    double value = this.values[this.count - 1];
                    byte value2 = this.types[this.count - 1];
                    for (int k = this.count - 1; k > this.count - n; k--)
                    {
                        this.values[k] = this.values[k - 1];
                        this.types[k] = this.types[k - 1];
                    }

                    this.values[this.count - n] = value;
                    this.types[this.count - n] = value2;
                }
            }

            #endregion
        }

        /// <summary>
        /// None marks parse placeholders and, on OperandStack, booleans. Number is also the stack
        /// tag for numbers. Operator tokens hold an Operators index, and Offset tokens hold a
        /// position in the token list.
        /// </summary>
        private enum TokenType
        {
            None,
            Number,
            Operator,
            Offset
        }

        #endregion
    }
}
