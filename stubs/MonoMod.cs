// Stand-in for MonoMod's IL hooks (MonoMod.Cil) on the real Mono.Cecil, not a copy of its run-time
// detours: the hooked method is read with Cecil, changed by the manipulators, compiled and run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using OpCode = Mono.Cecil.Cil.OpCode;
using OpCodes = Mono.Cecil.Cil.OpCodes;
using Emit = System.Reflection.Emit.OpCodes;
using EmitOpCode = System.Reflection.Emit.OpCode;

namespace MonoMod.Cil
{
    // AfterLabel stands where Before does.
    public enum MoveType
    {
        Before,
        /// <summary>
        /// In MonoMod, AfterLabel also moves branches that targeted the found instruction onto the
        /// emitted code; here Cecil branches keep their target, so those branches skip the inserted
        /// code, as with Before.
        /// </summary>
        AfterLabel,
        After
    }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        private static readonly Dictionary<short, EmitOpCode> opCodes = typeof(Emit).GetFields()
            .Select(field => (EmitOpCode)field.GetValue(null)).ToDictionary(op => op.Value);

        public readonly IList<Instruction> Instrs;

        private ILContext(MethodDefinition method)
        {
            Instrs = method.Body.Instructions;
        }

        // Runs the manipulators, in the order added, on a parameterless method's instructions, then
        // the result on self, with the inserted delegates as argument 1.
        public static void Run(MethodBase method, Manipulator manipulators, object self)
        {
            using AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(method.Module.Assembly.Location);
            MethodDefinition definition = (MethodDefinition)assembly.MainModule.LookupToken(method.MetadataToken);
            // The manipulators change only this newly read copy, on every Build; MonoMod applies
            // an IL hook's manipulator when the hook is made and patches the method itself for all
            // its callers.
            manipulators(new ILContext(definition));
            definition.Body.SimplifyMacros();

            Type[] parameters = { method.DeclaringType, typeof(object[]) };
            DynamicMethod dynamicMethod = new DynamicMethod(method.Name, null, parameters, method.DeclaringType, true);
            ILGenerator il = dynamicMethod.GetILGenerator();
            // Only the compiled method's own locals are declared, so a local that a manipulator
            // adds has no builder here, though MonoMod's IL hooks allow new locals.
            LocalBuilder[] locals = method.GetMethodBody().LocalVariables.Select(v => il.DeclareLocal(v.LocalType)).ToArray();
            Dictionary<Instruction, Label> labels = definition.Body.Instructions.ToDictionary(i => i, i => il.DefineLabel());
            List<object> delegates = new List<object>();
            foreach (Instruction instruction in definition.Body.Instructions)
            {
                il.MarkLabel(labels[instruction]);
                EmitOpCode op = opCodes[instruction.OpCode.Value];
                int token = (instruction.Operand as MemberReference)?.MetadataToken.ToInt32() ?? 0;
                switch (instruction.Operand)
                {
                    case null: il.Emit(op); break;
                    case string s: il.Emit(op, s); break;
                    case int n: il.Emit(op, n); break;
                    case Instruction target: il.Emit(op, labels[target]); break;
                    case VariableDefinition v: il.Emit(op, locals[v.Index]); break;
                    case ParameterDefinition p: il.Emit(op, (short)p.Sequence); break;
                    case FieldReference: il.Emit(op, method.Module.ResolveField(token)); break;
                    case TypeReference: il.Emit(op, method.Module.ResolveType(token)); break;
                    case MethodReference when method.Module.ResolveMethod(token) is ConstructorInfo constructor: il.Emit(op, constructor); break;
                    case MethodReference: il.Emit(op, (MethodInfo)method.Module.ResolveMethod(token)); break;
                    case Delegate callback:
                        // The values on the stack go through locals to the delegate.
                        MethodInfo invoke = callback.GetType().GetMethod("Invoke");
                        LocalBuilder[] args = invoke.GetParameters().Select(p => il.DeclareLocal(p.ParameterType)).ToArray();
                        for (int i = args.Length - 1; i >= 0; i--)
                        {
                            il.Emit(Emit.Stloc, args[i]);
                        }
                        il.Emit(Emit.Ldarg_1);
                        il.Emit(Emit.Ldc_I4, delegates.Count);
                        il.Emit(Emit.Ldelem_Ref);
                        il.Emit(Emit.Castclass, callback.GetType());
                        foreach (LocalBuilder arg in args)
                        {
                            il.Emit(Emit.Ldloc, arg);
                        }
                        il.Emit(Emit.Callvirt, invoke);
                        delegates.Add(callback);
                        break;
                }
            }
            dynamicMethod.Invoke(null, new[] { self, delegates.ToArray() });
        }
    }

    public class ILCursor
    {
        private readonly IList<Instruction> instrs;

        public ILCursor(ILContext context)
        {
            instrs = context.Instrs;
        }

        // The cursor stands before the instruction at Index.
        public int Index { get; set; }

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) => TryGoto(moveType, Index, 1, predicates);

        public bool TryGotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates) => TryGoto(moveType, Math.Min(Index - 1, instrs.Count - predicates.Length), -1, predicates);

        private bool TryGoto(MoveType moveType, int start, int step, Func<Instruction, bool>[] predicates)
        {
            for (int i = start; i >= 0 && i + predicates.Length <= instrs.Count; i += step)
            {
                if (predicates.Select((predicate, k) => predicate(instrs[i + k])).All(match => match))
                {
                    Index = moveType == MoveType.After ? i + predicates.Length : i;
                    return true;
                }
            }
            return false;
        }

        public void Emit(OpCode opCode) => instrs.Insert(Index++, Instruction.Create(opCode));

        // The delegate stands as the call's operand until ILContext.Run compiles it.
        public void EmitDelegate<T>(T callback) where T : Delegate
        {
            Instruction call = Instruction.Create(OpCodes.Nop);
            call.OpCode = OpCodes.Call;
            call.Operand = callback;
            instrs.Insert(Index++, call);
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdstr(this Instruction instr, string value) => instr.OpCode == OpCodes.Ldstr && (string)instr.Operand == value;

        public static bool MatchCallOrCallvirt<T>(this Instruction instr, string name) =>
            (instr.OpCode == OpCodes.Call || instr.OpCode == OpCodes.Callvirt) && instr.Operand is MethodReference method
            && method.DeclaringType.FullName == typeof(T).FullName && method.Name == name;
    }
}
