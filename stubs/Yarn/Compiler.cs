// Stand-in for Yarn Spinner's compiler (Yarn.Compiler): turns the text of a Yarn v1 script into a Program of nodes and instructions.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Yarn
{
    // Nodes are "title: Name", a "---" line, the body and a "===" line. Body statements:
    //   a line of text                     delivered as a line; its id is its text
    //   -> option text                     shortcut option; the lines indented under it are its body
    //   [[Option text|Node]]               option shown at the end of the node, leading to Node
    //   [[Node]]                           go to Node
    //   <<if expr>> <<elseif expr>> <<else>> <<endif>>
    //   // comment
    // Expressions: numbers, "strings", true, false, $variables, function(args), ( ),
    // == != < > <= >=, and/&&, or/||, not/!
    internal class Compiler
    {
        private class BodyLine
        {
            public int indent;
            public string text;
        }

        private readonly Node node;
        private readonly List<BodyLine> lines;
        private int position;
        private int labelCount;
        private bool nodeOptionsAdded;

        private Compiler(string title, List<BodyLine> body)
        {
            node = new Node { Name = title };
            lines = body;
        }

        public static Program Compile(string source)
        {
            Program program = new Program();
            string[] rows = source.Replace("\r", "").Split('\n');
            int row = 0;
            while (row < rows.Length)
            {
                string title = null;
                while (row < rows.Length && rows[row].Trim() != "---")
                {
                    string header = rows[row].Trim();
                    if (header.StartsWith("title:"))
                    {
                        title = header.Substring("title:".Length).Trim();
                    }
                    row++;
                }
                if (row >= rows.Length)
                {
                    if (title != null)
                    {
                        throw new FormatException("Node " + title + " has no '---' line");
                    }
                    break;
                }
                row++;

                List<BodyLine> body = new List<BodyLine>();
                while (row < rows.Length && rows[row].Trim() != "===")
                {
                    string text = rows[row].Trim();
                    if (text.Length > 0 && !text.StartsWith("//"))
                    {
                        body.Add(new BodyLine { indent = Indent(rows[row]), text = text });
                    }
                    row++;
                }
                row++;

                if (title == null)
                {
                    throw new FormatException("A node has no title");
                }
                program.Nodes[title] = new Compiler(title, body).CompileNode();
            }
            return program;
        }

        private static int Indent(string row)
        {
            int indent = 0;
            foreach (char c in row)
            {
                if (c == ' ')
                {
                    indent++;
                }
                else if (c == '\t')
                {
                    indent += 4;
                }
                else
                {
                    break;
                }
            }
            return indent;
        }

        private Node CompileNode()
        {
            CompileBlock(-1);
            if (position < lines.Count)
            {
                throw new FormatException("Unexpected " + lines[position].text + " in node " + node.Name);
            }

            if (nodeOptionsAdded)
            {
                Emit(Instruction.Types.OpCode.ShowOptions);
                Emit(Instruction.Types.OpCode.RunNode);
            }
            else
            {
                Emit(Instruction.Types.OpCode.Stop);
            }
            return node;
        }

        // Compiles statements indented deeper than parentIndent, up to an <<elseif>>, <<else>> or <<endif>>
        private void CompileBlock(int parentIndent)
        {
            while (position < lines.Count && lines[position].indent > parentIndent)
            {
                string text = lines[position].text;
                if (text.StartsWith("<<elseif") || text.StartsWith("<<else>>") || text.StartsWith("<<endif>>"))
                {
                    return;
                }

                if (text.StartsWith("->"))
                {
                    CompileShortcutOptions();
                }
                else if (text.StartsWith("<<if "))
                {
                    CompileIf(parentIndent);
                }
                else if (text.StartsWith("<<"))
                {
                    // Any command other than the if family throws in this stub, whereas Yarn
                    // Spinner compiles <<set>> into a variable store and other commands into a
                    // RunCommand instruction.
                    throw new FormatException("Unsupported command " + text + " in node " + node.Name);
                }
                else if (text.StartsWith("[[") && text.EndsWith("]]"))
                {
                    string[] parts = text.Substring(2, text.Length - 4).Split('|');
                    if (parts.Length == 2)
                    {
                        Emit(Instruction.Types.OpCode.AddOption, parts[0].Trim(), parts[1].Trim());
                        nodeOptionsAdded = true;
                    }
                    else
                    {
                        Emit(Instruction.Types.OpCode.RunNode, parts[0].Trim());
                    }
                    position++;
                }
                else
                {
                    // The line's id is its own text here, whereas Yarn Spinner's compiler gives
                    // each line a string-table id (from a #line tag or generated) and keeps the
                    // text in the string table.
                    Emit(Instruction.Types.OpCode.RunLine, text);
                    position++;
                }
            }
        }

        private void CompileShortcutOptions()
        {
            int indent = lines[position].indent;
            List<string> texts = new List<string>();
            List<int> bodyStarts = new List<int>();
            while (position < lines.Count && lines[position].indent == indent && lines[position].text.StartsWith("->"))
            {
                // Everything after the arrow becomes the option text, so a trailing <<if ...>>
                // condition, which Yarn Spinner attaches to the option as its condition, stays
                // part of the text in this stub.
                texts.Add(lines[position].text.Substring(2).Trim());
                position++;
                bodyStarts.Add(position);
                while (position < lines.Count && lines[position].indent > indent)
                {
                    position++;
                }
            }
            int after = position;

            string endLabel = NewLabel();
            List<string> optionLabels = new List<string>();
            for (int i = 0; i < texts.Count; i++)
            {
                optionLabels.Add(NewLabel());
                Emit(Instruction.Types.OpCode.AddOption, texts[i], optionLabels[i]);
            }
            Emit(Instruction.Types.OpCode.ShowOptions);
            Emit(Instruction.Types.OpCode.Jump);

            for (int i = 0; i < texts.Count; i++)
            {
                MarkLabel(optionLabels[i]);
                position = bodyStarts[i];
                CompileBlock(indent);
                Emit(Instruction.Types.OpCode.JumpTo, endLabel);
            }
            MarkLabel(endLabel);
            position = after;
        }

        private void CompileIf(int parentIndent)
        {
            string endLabel = NewLabel();
            while (true)
            {
                string text = lines[position].text;
                position++;
                if (text.StartsWith("<<else>>"))
                {
                    CompileBlock(parentIndent);
                }
                else
                {
                    string keyword = text.StartsWith("<<if ") ? "<<if " : "<<elseif ";
                    CompileExpression(text.Substring(keyword.Length, text.Length - keyword.Length - 2));
                    string nextLabel = NewLabel();
                    Emit(Instruction.Types.OpCode.JumpIfFalse, nextLabel);
                    CompileBlock(parentIndent);
                    Emit(Instruction.Types.OpCode.JumpTo, endLabel);
                    MarkLabel(nextLabel);
                }

                if (position >= lines.Count || !lines[position].text.StartsWith("<<"))
                {
                    throw new FormatException("<<if>> without <<endif>> in node " + node.Name);
                }
                if (lines[position].text.StartsWith("<<endif>>"))
                {
                    position++;
                    break;
                }
            }
            MarkLabel(endLabel);
        }

        private string NewLabel()
        {
            labelCount++;
            return "L" + labelCount;
        }

        private void MarkLabel(string label)
        {
            node.Labels[label] = node.Instructions.Count;
        }

        private void Emit(Instruction.Types.OpCode opcode, params object[] operands)
        {
            Instruction instruction = new Instruction { Opcode = opcode };
            foreach (object operand in operands)
            {
                switch (operand)
                {
                    case string s:
                        instruction.Operands.Add(new Operand(s));
                        break;
                    case float f:
                        instruction.Operands.Add(new Operand(f));
                        break;
                    case bool b:
                        instruction.Operands.Add(new Operand(b));
                        break;
                }
            }
            node.Instructions.Add(instruction);
        }

        // Expressions compile to pushes and function calls, the operators being functions of the Dialogue
        private List<string> tokens;
        private int token;

        private void CompileExpression(string expression)
        {
            tokens = Tokenise(expression);
            token = 0;
            CompileOr();
            if (token < tokens.Count)
            {
                throw new FormatException("Unexpected " + tokens[token] + " in " + expression + " in node " + node.Name);
            }
        }

        private static readonly string[] TwoCharacterOperators = { "==", "!=", "<=", ">=", "&&", "||" };

        private static List<string> Tokenise(string expression)
        {
            List<string> result = new List<string>();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '"')
                {
                    i = expression.IndexOf('"', i + 1) + 1;
                    if (i == 0)
                    {
                        throw new FormatException("Unclosed string in " + expression);
                    }
                }
                else if (char.IsLetterOrDigit(c) || c == '$' || c == '_' || c == '.')
                {
                    i++;
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_' || expression[i] == '.'))
                    {
                        i++;
                    }
                }
                else if (i + 1 < expression.Length && Array.IndexOf(TwoCharacterOperators, expression.Substring(i, 2)) >= 0)
                {
                    i += 2;
                }
                else
                {
                    i++;
                }
                result.Add(expression.Substring(start, i - start));
            }
            return result;
        }

        private string Peek()
        {
            return token < tokens.Count ? tokens[token] : "";
        }

        private string Next()
        {
            if (token >= tokens.Count)
            {
                throw new FormatException("Expression ends too soon in node " + node.Name);
            }
            token++;
            return tokens[token - 1];
        }

        private void CompileOr()
        {
            CompileAnd();
            while (Peek() == "or" || Peek() == "||")
            {
                Next();
                CompileAnd();
                Emit(Instruction.Types.OpCode.CallFunc, "Or");
            }
        }

        private void CompileAnd()
        {
            CompileComparison();
            while (Peek() == "and" || Peek() == "&&")
            {
                Next();
                CompileComparison();
                Emit(Instruction.Types.OpCode.CallFunc, "And");
            }
        }

        private void CompileComparison()
        {
            CompileUnary();
            string function = null;
            // Only the symbol forms of the comparisons are recognised. Yarn Spinner also accepts
            // word operators such as is, eq, neq, gt, lt, gte, lte and xor, and arithmetic with +,
            // -, *, / and %. This stub compiles none of those.
            switch (Peek())
            {
                case "==":
                    function = "EqualTo";
                    break;
                case "!=":
                    function = "NotEqualTo";
                    break;
                case ">":
                    function = "GreaterThan";
                    break;
                case ">=":
                    function = "GreaterThanOrEqualTo";
                    break;
                case "<":
                    function = "LessThan";
                    break;
                case "<=":
                    function = "LessThanOrEqualTo";
                    break;
            }
            if (function != null)
            {
                Next();
                CompileUnary();
                Emit(Instruction.Types.OpCode.CallFunc, function);
            }
        }

        private void CompileUnary()
        {
            if (Peek() == "not" || Peek() == "!")
            {
                Next();
                CompileUnary();
                Emit(Instruction.Types.OpCode.CallFunc, "Not");
                return;
            }

            string current = Next();
            if (current == "(")
            {
                CompileOr();
                Next();
            }
            else if (current.StartsWith("\""))
            {
                Emit(Instruction.Types.OpCode.PushString, current.Substring(1, current.Length - 2));
            }
            else if (current == "true" || current == "false")
            {
                Emit(Instruction.Types.OpCode.PushBool, current == "true");
            }
            else if (current.StartsWith("$"))
            {
                Emit(Instruction.Types.OpCode.PushVariable, current);
            }
            else if (char.IsDigit(current[0]))
            {
                Emit(Instruction.Types.OpCode.PushFloat, float.Parse(current, CultureInfo.InvariantCulture));
            }
            else
            {
                Next();
                while (Peek() != ")")
                {
                    CompileOr();
                    if (Peek() == ",")
                    {
                        Next();
                    }
                }
                Next();
                Emit(Instruction.Types.OpCode.CallFunc, current);
            }
        }
    }
}
