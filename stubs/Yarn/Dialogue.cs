// Stand-in for Yarn Spinner's core (Yarn, v1 model): Dialogue, the machine that runs a node's instructions and hands lines and options to its handlers.
using System;
using System.Collections.Generic;

namespace Yarn
{
    public class Dialogue
    {
        public delegate void LineHandler(string lineID);
        public delegate void OptionsHandler(List<string> optionIDs);
        public delegate void NodeStartHandler(string nodeName);
        public delegate void NodeCompleteHandler(string completedNodeName);
        public delegate void DialogueCompleteHandler();

        public LineHandler lineHandler;
        public OptionsHandler optionsHandler;
        public NodeStartHandler nodeStartHandler;
        public NodeCompleteHandler nodeCompleteHandler;
        public DialogueCompleteHandler dialogueCompleteHandler;

        // Variable storage, names with their '$'
        public Dictionary<string, Value> variables { get; } = new Dictionary<string, Value>();

        private enum ExecutionState
        {
            Stopped,
            WaitingForContinue,
            WaitingOnOptionSelection,
            Running
        }

        private class Function
        {
            public int parameterCount;
            public Func<Value[], object> implementation;
        }

        private class Option
        {
            public string id;
            public string destination;
        }

        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private readonly Dictionary<string, Function> functions = new Dictionary<string, Function>();
        private readonly Stack<Value> stack = new Stack<Value>();
        private readonly List<Option> options = new List<Option>();
        private ExecutionState state = ExecutionState.Stopped;
        private Node currentNode;
        private int programCounter;

        public Dialogue()
        {
            // Only comparison and logic operators are registered in this stub, while Yarn
            // Spinner's standard library also provides arithmetic ones such as Add and Multiply.
            RegisterFunction("EqualTo", 2, p => p[0].EqualTo(p[1]));
            RegisterFunction("NotEqualTo", 2, p => !p[0].EqualTo(p[1]));
            RegisterFunction("GreaterThan", 2, p => p[0].AsNumber > p[1].AsNumber);
            RegisterFunction("GreaterThanOrEqualTo", 2, p => p[0].AsNumber >= p[1].AsNumber);
            RegisterFunction("LessThan", 2, p => p[0].AsNumber < p[1].AsNumber);
            RegisterFunction("LessThanOrEqualTo", 2, p => p[0].AsNumber <= p[1].AsNumber);
            RegisterFunction("And", 2, p => p[0].AsBool && p[1].AsBool);
            RegisterFunction("Or", 2, p => p[0].AsBool || p[1].AsBool);
            RegisterFunction("Not", 1, p => !p[0].AsBool);
        }

        public void RegisterFunction(string name, int parameterCount, Func<Value[], object> implementation)
        {
            functions[name] = new Function { parameterCount = parameterCount, implementation = implementation };
        }

        // Nodes of a later program replace nodes of the same name
        public void AddProgram(Program program)
        {
            foreach (KeyValuePair<string, Node> node in program.Nodes)
            {
                nodes[node.Key] = node.Value;
            }
        }

        public void UnloadAll()
        {
            nodes.Clear();
            variables.Clear();
        }

        public void SetNode(string nodeName)
        {
            stack.Clear();
            options.Clear();
            EnterNode(nodeName);
            state = ExecutionState.WaitingForContinue;
        }

        // Runs until a line, the options or the end of the dialogue
        public void Continue()
        {
            state = ExecutionState.Running;
            while (state == ExecutionState.Running)
            {
                Instruction instruction = currentNode.Instructions[programCounter];
                programCounter++;
                RunInstruction(instruction);
            }
        }

        public void SetSelectedOption(int index)
        {
            // This stub checks neither the state nor the index here, while Yarn Spinner throws
            // when the dialogue is not waiting on an option selection.
            stack.Push(new Value(options[index].destination));
            options.Clear();
            state = ExecutionState.WaitingForContinue;
        }

        public void Stop()
        {
            state = ExecutionState.Stopped;
        }

        private void EnterNode(string nodeName)
        {
            currentNode = nodes[nodeName];
            programCounter = 0;
            nodeStartHandler?.Invoke(nodeName);
        }

        private void RunInstruction(Instruction instruction)
        {
            List<Operand> operands = instruction.Operands;
            switch (instruction.Opcode)
            {
                case Instruction.Types.OpCode.RunLine:
                    // Execution always pauses after a line in this stub, whereas in Yarn Spinner
                    // 1.x the line handler's return value decides whether to pause or go on
                    // running.
                    state = ExecutionState.WaitingForContinue;
                    lineHandler(operands[0].StringValue);
                    break;
                case Instruction.Types.OpCode.AddOption:
                    options.Add(new Option { id = operands[0].StringValue, destination = operands[1].StringValue });
                    break;
                case Instruction.Types.OpCode.ShowOptions:
                    state = ExecutionState.WaitingOnOptionSelection;
                    List<string> optionIDs = options.ConvertAll(o => o.id);
                    optionsHandler(optionIDs);
                    break;
                case Instruction.Types.OpCode.Jump:
                    programCounter = currentNode.Labels[stack.Pop().AsString];
                    break;
                case Instruction.Types.OpCode.JumpTo:
                    programCounter = currentNode.Labels[operands[0].StringValue];
                    break;
                case Instruction.Types.OpCode.JumpIfFalse:
                    if (!stack.Pop().AsBool)
                    {
                        programCounter = currentNode.Labels[operands[0].StringValue];
                    }
                    break;
                case Instruction.Types.OpCode.RunNode:
                    nodeCompleteHandler?.Invoke(currentNode.Name);
                    EnterNode(operands.Count > 0 ? operands[0].StringValue : stack.Pop().AsString);
                    break;
                case Instruction.Types.OpCode.PushString:
                    stack.Push(new Value(operands[0].StringValue));
                    break;
                case Instruction.Types.OpCode.PushFloat:
                    stack.Push(new Value(operands[0].FloatValue));
                    break;
                case Instruction.Types.OpCode.PushBool:
                    stack.Push(new Value(operands[0].BoolValue));
                    break;
                case Instruction.Types.OpCode.PushVariable:
                    variables.TryGetValue(operands[0].StringValue, out Value variable);
                    stack.Push(new Value(variable));
                    break;
                case Instruction.Types.OpCode.CallFunc:
                    Function function = functions[operands[0].StringValue];
                    Value[] parameters = new Value[function.parameterCount];
                    for (int i = parameters.Length - 1; i >= 0; i--)
                    {
                        parameters[i] = stack.Pop();
                    }
                    stack.Push(new Value(function.implementation(parameters)));
                    break;
                case Instruction.Types.OpCode.Stop:
                    state = ExecutionState.Stopped;
                    nodeCompleteHandler?.Invoke(currentNode.Name);
                    dialogueCompleteHandler();
                    break;
            }
        }
    }
}
