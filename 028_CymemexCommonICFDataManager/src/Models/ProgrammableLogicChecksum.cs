/*
 * Walks a programmable-logic project tree and feeds its fields, in a fixed order, into a 16-bit
 * running value passed by ref to Checksum.OperacionCRC. The walk goes from the project to its
 * programs, then to each POU and that POU's variable group, defines and FBD diagram, with
 * overloads chosen by static type. Every overload returns early on null, so absent parts add
 * nothing. Callers seed the value and read it afterwards. Hashing a diagram also reorders its
 * element list in place, so the call changes the model it reads.
 */
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.Models;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Cymemex.Common.ICFDataManager.Models;
public static class ProgrammableLogicChecksum
{
    /// <summary>
    /// Project-level text fields go in first, then the programs subtree; the order of these calls
    /// fixes the sequence fed to OperacionCRC, so reordering them changes the result.
    /// </summary>
    public static void UpdateCRC(ProgrammableLogic pl, ref UInt16 _CRC)
    {
        if (pl == null)
            return;
        Checksum.OperacionCRC(pl.EditTool, ref _CRC);
        Checksum.OperacionCRC(pl.ToolVersion, ref _CRC);
        Checksum.OperacionCRC(pl.ProjectName, ref _CRC);
        UpdateCRC(pl.Programs, ref _CRC);
    }
    /// <summary>
    /// POUs are folded in list order, so the same POUs in a different order give a different
    /// sequence of inputs.
    /// </summary>
    public static void UpdateCRC(Programs pl, ref UInt16 _CRC)
    {
        if (pl == null)
            return;
        Checksum.OperacionCRC(pl.Id, ref _CRC);
        if (pl.Pous != null)
        {
            for (int i = 0; i < pl.Pous.Count; i++)
            {
                UpdateCRC(pl.Pous[i], ref _CRC);
            }
        }
    }
    /// <summary>
    /// Nine scalar fields come before the three child objects; a null vargroup, Defines or
    /// SourceFBD is skipped by the callee's own null check rather than here.
    /// </summary>
    public static void UpdateCRC(Pou pou, ref UInt16 _CRC)
    {
        if (pou == null)
            return;
        Checksum.OperacionCRC(pou._name, ref _CRC);
        Checksum.OperacionCRC(pou.Kind, ref _CRC);
        Checksum.OperacionCRC(pou.Period, ref _CRC);
        Checksum.OperacionCRC(pou.Phase, ref _CRC);
        Checksum.OperacionCRC(pou.Lge, ref _CRC);
        Checksum.OperacionCRC(pou._ztask, ref _CRC);
        Checksum.OperacionCRC(pou.Color, ref _CRC);
        Checksum.OperacionCRC(pou.Desc, ref _CRC);
        Checksum.OperacionCRC(pou.Srcdic, ref _CRC);
        UpdateCRC(pou.vargroup, ref _CRC);
        UpdateCRC(pou.Defines, ref _CRC);
        UpdateCRC(pou.SourceFBD, ref _CRC);
    }
    public static void UpdateCRC(VarGroup vg, ref UInt16 _CRC)
    {
        if (vg == null)
            return;
        Checksum.OperacionCRC(vg.Name, ref _CRC);
        Checksum.OperacionCRC(vg.Kind, ref _CRC);
        if (vg.Vars != null)
        {
            for (int i = 0; i < vg.Vars.Count(); i++)
            {
                UpdateCRC(vg.Vars[i], ref _CRC);
            }
        }
    }
    public static void UpdateCRC(Defines def, ref UInt16 _CRC)
    {
        if (def == null)
            return;
        Checksum.OperacionCRC(def.DefName, ref _CRC);
    }
    /// <summary>
    /// Each variable adds its name and type, then each of its info entries in list order.
    /// </summary>
    public static void UpdateCRC(StratonVar stvar, ref UInt16 _CRC)
    {
        if (stvar == null)
            return;
        Checksum.OperacionCRC(stvar.VarName, ref _CRC);
        Checksum.OperacionCRC(stvar.Type, ref _CRC);
        if (stvar.VarInfos != null)
        {
            for (int i = 0; i < stvar.VarInfos.Count(); i++)
            {
                UpdateCRC(stvar.VarInfos[i], ref _CRC);
            }
        }
    }
    public static void UpdateCRC(Varinfo vi, ref UInt16 _CRC)
    {
        if (vi == null)
            return;
        Checksum.OperacionCRC(vi.type, ref _CRC);
        Checksum.OperacionCRC(vi.data, ref _CRC);
    }
    /// <summary>
    /// Cell sizes go first, then the diagram elements; lines are put into a canonical order before
    /// hashing, so the result does not depend on the order in which lines sit in the list.
    /// </summary>
    public static void UpdateCRC(sourceFBD sfbd, ref UInt16 _CRC)
    {
        if (sfbd == null)
            return;
        Checksum.OperacionCRC(sfbd.SxCell, ref _CRC);
        Checksum.OperacionCRC(sfbd.SyCell, ref _CRC);
        if (sfbd.FBDList != null)
        {
            //Order for NET 48.
            var orderFBDls = sfbd.FBDList.OfType<FBDline>().OrderBy(ln => ln.IdFrom + "-" + ln.IdTo + "-" + ln.PInFrom + "-" + ln.PInto).ToList();
            // The sort key joins IdFrom, IdTo, PInFrom and PInto with dashes and compares them as
            // text, so a key "10-4-0-1" sorts before "2-4-0-1". OrderBy is stable, so lines with
            // equal keys keep their relative order.
            for (int i = 0; i < orderFBDls.Count; i++)
            {
                // Removing and then re-adding every line moves all lines to the end of FBDList in
                // sorted order, while boxes, corners, comments and labels keep their relative
                // order ahead of them; this mutates the caller's diagram.
                sfbd.FBDList.Remove(orderFBDls[i]);
            }
            for (int i = 0; i < orderFBDls.Count; i++)
            {
                sfbd.FBDList.Add(orderFBDls[i]);
            }
            // Elements are dispatched by runtime type to the overloads below; the is-checks run in
            // this order, and an element that matches none of them adds nothing.
            for (int i = 0; i < sfbd.FBDList.Count; i++)
            {
                if (sfbd.FBDList[i] is FBDbox)
                {
                    UpdateCRC(sfbd.FBDList[i] as FBDbox, ref _CRC);
                }
                else if (sfbd.FBDList[i] is FBDvarbox)
                {
                    UpdateCRC(sfbd.FBDList[i] as FBDvarbox, ref _CRC);
                }
                else if (sfbd.FBDList[i] is FBDline)
                {
                    UpdateCRC(sfbd.FBDList[i] as FBDline, ref _CRC);
                }
                else if (sfbd.FBDList[i] is FBDcorner)
                {
                    UpdateCRC(sfbd.FBDList[i] as FBDcorner, ref _CRC);
                }
                else if (sfbd.FBDList[i] is FBDcomment)
                {
                    UpdateCRC(sfbd.FBDList[i] as FBDcomment, ref _CRC);
                }
                else if (sfbd.FBDList[i] is FBDlabel)
                {
                    UpdateCRC(sfbd.FBDList[i] as FBDlabel, ref _CRC);
                }
            }
        }
    }
    public static void UpdateCRC(FBDbox fdb, ref UInt16 _CRC)
    {
        if (fdb == null)
            return;
        Checksum.OperacionCRC(fdb.Id, ref _CRC);
        Checksum.OperacionCRC(fdb.Dx, ref _CRC);
        Checksum.OperacionCRC(fdb.Dy, ref _CRC);
        Checksum.OperacionCRC(fdb.Sx, ref _CRC);
        Checksum.OperacionCRC(fdb.Sy, ref _CRC);
        Checksum.OperacionCRC(fdb.Nbi, ref _CRC);
        Checksum.OperacionCRC(fdb.Nbo, ref _CRC);
        Checksum.OperacionCRC(fdb.Style, ref _CRC);
        Checksum.OperacionCRC(fdb.Kind, ref _CRC);
        Checksum.OperacionCRC(fdb.Type, ref _CRC);
        Checksum.OperacionCRC(fdb.Inst, ref _CRC);
    }
    public static void UpdateCRC(FBDvarbox fdbvb, ref UInt16 _CRC)
    {
        if (fdbvb == null)
            return;
        Checksum.OperacionCRC(fdbvb.Id, ref _CRC);
        Checksum.OperacionCRC(fdbvb.Dx, ref _CRC);
        Checksum.OperacionCRC(fdbvb.Dy, ref _CRC);
        Checksum.OperacionCRC(fdbvb.Sx, ref _CRC);
        Checksum.OperacionCRC(fdbvb.Sy, ref _CRC);
        Checksum.OperacionCRC(fdbvb.Style, ref _CRC);
        Checksum.OperacionCRC(fdbvb.Symbol, ref _CRC);
    }
    public static void UpdateCRC(FBDline fbdl, ref UInt16 _CRC)
    {
        if (fbdl == null)
            return;
        // Cutx, Cuty and Negate are hashed but are not part of the sort key, so two lines that
        // differ only in these fields keep their original relative order.
        Checksum.OperacionCRC(fbdl.Negate, ref _CRC);
        Checksum.OperacionCRC(fbdl.IdFrom, ref _CRC);
        Checksum.OperacionCRC(fbdl.IdTo, ref _CRC);
        Checksum.OperacionCRC(fbdl.PInFrom, ref _CRC);
        Checksum.OperacionCRC(fbdl.PInto, ref _CRC);
        Checksum.OperacionCRC(fbdl.Cutx, ref _CRC);
        Checksum.OperacionCRC(fbdl.Cuty, ref _CRC);
    }
    /// <summary>
    /// Corners add only their id, Dx, Dy and style, with no Sx or Sy as boxes have.
    /// </summary>
    public static void UpdateCRC(FBDcorner fdb, ref UInt16 _CRC)
    {
        if (fdb == null)
            return;
        Checksum.OperacionCRC(fdb.Id, ref _CRC);
        Checksum.OperacionCRC(fdb.Dx, ref _CRC);
        Checksum.OperacionCRC(fdb.Dy, ref _CRC);
        Checksum.OperacionCRC(fdb.Style, ref _CRC);
    }
    public static void UpdateCRC(FBDcomment fbdc, ref UInt16 _CRC)
    {
        if (fbdc == null)
            return;
        Checksum.OperacionCRC(fbdc.Id, ref _CRC);
        Checksum.OperacionCRC(fbdc.Dx, ref _CRC);
        Checksum.OperacionCRC(fbdc.Dy, ref _CRC);
        Checksum.OperacionCRC(fbdc.Sx, ref _CRC);
        Checksum.OperacionCRC(fbdc.Sy, ref _CRC);
        Checksum.OperacionCRC(fbdc.Style, ref _CRC);
    }
    public static void UpdateCRC(FBDlabel fbdl, ref UInt16 _CRC)
    {
        if (fbdl == null)
            return;
        Checksum.OperacionCRC(fbdl.Id, ref _CRC);
        Checksum.OperacionCRC(fbdl.Dx, ref _CRC);
        Checksum.OperacionCRC(fbdl.Dy, ref _CRC);
        Checksum.OperacionCRC(fbdl.Sx, ref _CRC);
        Checksum.OperacionCRC(fbdl.Sy, ref _CRC);
        Checksum.OperacionCRC(fbdl.Label, ref _CRC);
        Checksum.OperacionCRC(fbdl.Style, ref _CRC);
    }
}
