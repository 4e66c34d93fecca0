// Stand-in for Yarn Spinner's core (Yarn, v1 model): Program, ProgramParser, Node, Instruction and Operand, the compiled form of a Yarn script.
using System.Collections.Generic;
using System.Text;

namespace Yarn
{
    public class Program
    {
        public static ProgramParser Parser { get; } = new ProgramParser();

        public Dictionary<string, Node> Nodes { get; } = new Dictionary<string, Node>();
    }

    // A YarnProgram holds the UTF-8 text of its Yarn script; parsing it compiles the script.
    public class ProgramParser
    {
        public Program ParseFrom(byte[] data)
        {
            return Compiler.Compile(Encoding.UTF8.GetString(data));
        }
    }

    public class Node
    {
        public string Name { get; set; }

        public List<Instruction> Instructions { get; } = new List<Instruction>();

        // Label name -> index of the instruction it marks
        public Dictionary<string, int> Labels { get; } = new Dictionary<string, int>();
    }

    public class Instruction
    {
        public static class Types
        {
            public enum OpCode
            {
                // Operand: line id (its text). Delivers a line and waits for Continue.
                RunLine,
                // Operands: option line id (its text), destination (node name or label)
                AddOption,
                // Delivers the options added so far and waits for a selection; the chosen destination is pushed
                ShowOptions,
                // Pops a label and jumps to it
                Jump,
                // Operand: label
                JumpTo,
                // Operand: label. Pops a value and jumps if it is false
                JumpIfFalse,
                // Optional operand: node name; without it, pops the node name
                RunNode,
                PushString,
                PushFloat,
                PushBool,
                // Operand: variable name ($name)
                PushVariable,
                // Operand: function name. Pops the function's parameters and pushes its result
                CallFunc,
                Stop
            }
        }

        public Types.OpCode Opcode { get; set; }

        public List<Operand> Operands { get; } = new List<Operand>();
    }

    public class Operand
    {
        public string StringValue { get; }
        public float FloatValue { get; }
        public bool BoolValue { get; }

        public Operand(string value)
        {
            StringValue = value;
        }

        public Operand(float value)
        {
            FloatValue = value;
        }

        public Operand(bool value)
        {
            BoolValue = value;
        }
    }
}
