using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Cymemex.Common.SDILReader
{
    /// <summary>
    /// One instruction of a method body: its opcode, its operand (a MethodBase, FieldInfo, Type,
    /// string, number, branch target offset or switch targets, already resolved where the module
    /// allows) and its offset in the body.
    /// </summary>
    public class ILInstruction
    {
        public OpCode Code { get; set; }

        public object Operand { get; set; }

        public int Offset { get; set; }

        /// <summary>
        /// "IL_0004: call System.String Traduccion(System.String)".
        /// </summary>
        public string GetCode()
        {
            string text = string.Format("IL_{0:x4}: {1}", Offset, Code.Name);
            if (Operand == null)
            {
                return text;
            }
            switch (Code.OperandType)
            {
                case OperandType.InlineString:
                    return text + " \"" + Operand + "\"";
                case OperandType.ShortInlineBrTarget:
                case OperandType.InlineBrTarget:
                    return text + string.Format(" IL_{0:x4}", Operand);
                case OperandType.InlineSwitch:
                    return text + " (" + string.Join(", ", Array.ConvertAll((int[])Operand, t => string.Format("IL_{0:x4}", t))) + ")";
                case OperandType.InlineMethod:
                case OperandType.InlineField:
                case OperandType.InlineType:
                case OperandType.InlineTok:
                    MemberInfo member = Operand as MemberInfo;
                    if (member != null && member.DeclaringType != null)
                    {
                        return text + " " + member.DeclaringType.FullName + "::" + member;
                    }
                    return text + " " + Operand;
                default:
                    return text + " " + Operand;
            }
        }
    }
}
