/*
 * Decodes a method's IL bytes into a list of ILInstruction objects and can print them as text. A
 * static constructor builds two opcode lookup tables by reflecting over OpCodes. The constructor
 * reads the body and decodes it at once. ConstructInstructions walks the bytes, reading each
 * operand by its OperandType. Resolve turns metadata tokens into reflection objects. GetBodyCode
 * then formats the filled list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace Cymemex.Common.SDILReader
{
    /// <summary>
    /// Reads the IL of a method body (MethodBody.GetILAsByteArray) into instructions. Tokens are
    /// resolved through the method's module; one that can't be resolved stays as its number.
    /// </summary>
    public class MethodBodyReader
    {
        /// <summary>
        /// Indexed by the opcode's single byte; twoByteOpCodes is indexed by the second byte of
        /// codes that start with 0xfe.
        /// </summary>
        private static readonly OpCode[] oneByteOpCodes = new OpCode[0x100];
        private static readonly OpCode[] twoByteOpCodes = new OpCode[0x100];

        /// <summary>
        /// Filled once by the constructor; it stays empty when the method has no IL body.
        /// </summary>
        public List<ILInstruction> instructions = new List<ILInstruction>();

        private readonly MethodInfo method;
        private readonly byte[] il;

        static MethodBodyReader()
        {
            foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                OpCode code = (OpCode)field.GetValue(null);
                // OpCode.Value is a short, so two-byte codes are negative; the unchecked cast
                // keeps the bit pattern. For example, a Value of 0xfe01 becomes index 0x01 in
                // twoByteOpCodes.
                ushort value = unchecked((ushort)code.Value);
                if (code.Size == 1)
                {
                    oneByteOpCodes[value] = code;
                }
                else
                {
                    twoByteOpCodes[value & 0xff] = code;
                }
            }
        }

        public MethodBodyReader(MethodInfo mi)
        {
            method = mi;
            // GetMethodBody returns null for methods without IL, such as abstract ones, so
            // decoding is skipped.
            MethodBody body = mi.GetMethodBody();
            il = body == null ? null : body.GetILAsByteArray();
            if (il != null)
            {
                ConstructInstructions();
            }
        }

        /// <summary>
        /// The instructions as text, one a line.
        /// </summary>
        public string GetBodyCode()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ILInstruction instruction in instructions)
            {
                sb.AppendLine(instruction.GetCode());
            }
            return sb.ToString();
        }

        private void ConstructInstructions()
        {
            Module module = method.Module;
            // The declaring type's and method's generic arguments are passed to Resolve so tokens
            // that refer to generic parameters resolve in this method's context.
            Type[] typeArgs = method.DeclaringType != null && method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
            Type[] methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : null;
            int position = 0;
            while (position < il.Length)
            {
                ILInstruction instruction = new ILInstruction();
                instruction.Offset = position;
                byte first = il[position++];
                // A first byte of 0xfe means a second byte follows and selects from the two-byte
                // table.
                OpCode code = first == 0xfe ? twoByteOpCodes[il[position++]] : oneByteOpCodes[first];
                instruction.Code = code;

                switch (code.OperandType)
                {
                    case OperandType.InlineNone:
                        break;
                    case OperandType.ShortInlineBrTarget:
                        sbyte shortDelta = (sbyte)il[position++];
                        // The delta counts from the end of this instruction. For example, br.s at
                        // offset 10 with delta 5 ends at 12, so the target is 17; a delta of -4
                        // gives 8.
                        instruction.Operand = position + shortDelta;
                        break;
                    case OperandType.ShortInlineI:
                        // Only ldc.i4.s takes its byte as signed; other ShortInlineI operands stay
                        // as an unsigned byte.
                        instruction.Operand = code == OpCodes.Ldc_I4_S ? (sbyte)il[position] : il[position];
                        position++;
                        break;
                    case OperandType.ShortInlineVar:
                        instruction.Operand = il[position++];
                        break;
                    case OperandType.InlineVar:
                        // Local or argument index, two bytes wide.
                        instruction.Operand = BitConverter.ToUInt16(il, position);
                        position += 2;
                        break;
                    case OperandType.InlineBrTarget:
                        int delta = BitConverter.ToInt32(il, position);
                        position += 4;
                        // As with the short form, the target is relative to the next instruction,
                        // here after the four-byte delta.
                        instruction.Operand = position + delta;
                        break;
                    case OperandType.InlineI:
                        instruction.Operand = BitConverter.ToInt32(il, position);
                        position += 4;
                        break;
                    case OperandType.ShortInlineR:
                        instruction.Operand = BitConverter.ToSingle(il, position);
                        position += 4;
                        break;
                    case OperandType.InlineI8:
                        instruction.Operand = BitConverter.ToInt64(il, position);
                        position += 8;
                        break;
                    case OperandType.InlineR:
                        instruction.Operand = BitConverter.ToDouble(il, position);
                        position += 8;
                        break;
                    case OperandType.InlineSwitch:
                        int count = BitConverter.ToInt32(il, position);
                        position += 4;
                        int[] targets = new int[count];
                        // The switch targets are relative to the end of the whole jump table. With
                        // count 2 read at position p, end is p + 8, and each target is end plus
                        // its delta.
                        int end = position + 4 * count;
                        for (int i = 0; i < count; i++)
                        {
                            targets[i] = end + BitConverter.ToInt32(il, position + 4 * i);
                        }
                        position = end;
                        instruction.Operand = targets;
                        break;
                    default:
                        // The remaining operand types carry a four-byte metadata token, which
                        // Resolve turns into a string, member, type or signature.
                        int token = BitConverter.ToInt32(il, position);
                        position += 4;
                        instruction.Operand = Resolve(module, code.OperandType, token, typeArgs, methodArgs);
                        break;
                }
                instructions.Add(instruction);
            }
        }

        /// <summary>
        /// Returns the raw token instead of throwing when resolution fails, so one unresolvable
        /// reference does not stop the decoding.
        /// </summary>
        private static object Resolve(Module module, OperandType operandType, int token, Type[] typeArgs, Type[] methodArgs)
        {
            try
            {
                switch (operandType)
                {
                    case OperandType.InlineString:
                        return module.ResolveString(token);
                    case OperandType.InlineMethod:
                        return module.ResolveMethod(token, typeArgs, methodArgs);
                    case OperandType.InlineField:
                        return module.ResolveField(token, typeArgs, methodArgs);
                    case OperandType.InlineType:
                        return module.ResolveType(token, typeArgs, methodArgs);
                    case OperandType.InlineTok:
                        return module.ResolveMember(token, typeArgs, methodArgs);
                    case OperandType.InlineSig:
                        return module.ResolveSignature(token);
                    default:
                        return token;
                }
            }
            catch (Exception)
            {
                return token;
            }
        }
    }
}
