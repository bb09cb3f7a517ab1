/*
 * Matches two lists of tree-node differences against each other, removes repeated entries and
 * turns each difference into an attribute-level report. Compara must run first. It fills
 * lista1No2, lista2No1 and listaComun and rewrites the tipo of every Difference it handles, and
 * Simplifica then reads those three lists. Reporte can take any list and builds each entry through
 * ComparaSegunAttr, which splits the two node texts with ConfigComparisonUtils and walks their
 * attributes side by side.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows;

namespace ConfigComparison
{
    public class AnalizaListaDif
    {
        /// <summary>
        /// Held as given, so Compara changes the tipo field on the caller's own Difference objects.
        /// </summary>
        private List<Difference> lista1, lista2;
        /// <summary>
        /// These stay null until Compara runs with both inputs non-null; listaComun holds the
        /// objects from lista1, not from lista2.
        /// </summary>
        public List<Difference> lista1No2, lista2No1, listaComun;
        public List<Difference> lista1No2Simplificada, lista2No1Simplificada, listaComunSimplificada;
        public AnalizaListaDif(List<Difference> l1, List<Difference> l2)
        {
            lista1 = l1;
            lista2 = l2;
        }
        /// <summary>
        /// Pairs an entry of lista1 with one of lista2 when they reference the same two TreeNode
        /// objects in swapped order. The ExisteAmbos check on both sides means each entry is paired
        /// at most once. If either input is null, nothing is created and the output lists keep
        /// their previous values.
        /// </summary>
        public void Compara()
        {
            long n = 0;
            if (lista1 != null && lista2 != null)
            {
                lista1No2 = new List<Difference>();
                lista2No1 = new List<Difference>();
                listaComun = new List<Difference>();
                for (int i = 0; i < lista1.Count; i++)
                {
                    for (int j = 0; j < lista2.Count; j++)
                    {
                        if (lista1[i].tipo != Difference.tipoDiff.ExisteAmbos &&
                            lista2[j].tipo != Difference.tipoDiff.ExisteAmbos &&
                            lista1[i].tn1 == lista2[j].tn2 && lista1[i].tn2 == lista2[j].tn1)
                        {
                            lista1[i].tipo = Difference.tipoDiff.ExisteAmbos;
                            lista2[j].tipo = Difference.tipoDiff.ExisteAmbos;
                            listaComun.Add(lista1[i]);
                        }
                        // The nested loop takes Count1 times Count2 steps, so the UI message queue
                        // is pumped every 10000 steps; 300 by 400 entries give 120000 steps and 12
                        // DoEvents calls.
                        n++;
                        if(n%10000==0)
                            System.Windows.Forms.Application.DoEvents();
                    }

                }
                // Unpaired entries are marked ExisteLocal and kept on their own side. An entry
                // that already held ExisteAmbos before Compara started is skipped here and by the
                // pairing loop, so it lands in none of the three lists.
                for (int i = 0; i < lista1.Count; i++)
                {
                    if (lista1[i].tipo != Difference.tipoDiff.ExisteAmbos)
                    {
                        lista1[i].tipo = Difference.tipoDiff.ExisteLocal;
                        lista1No2.Add(lista1[i]);
                    }
                }
                for (int i = 0; i < lista2.Count; i++)
                {
                    if (lista2[i].tipo != Difference.tipoDiff.ExisteAmbos)
                    {
                        lista2[i].tipo = Difference.tipoDiff.ExisteLocal;
                        lista2No1.Add(lista2[i]);
                    }
                }
            }
        }
        public void Simplifica()
        {
            lista1No2Simplificada = SimplificaLista(lista1No2);
            lista2No1Simplificada = SimplificaLista(lista2No1);
            listaComunSimplificada = SimplificaLista(listaComun);
        }
        /// <summary>
        /// Keeps the first entry for each distinct pair of tn1.Text and tn2.Text, in original
        /// order, by checking each entry against the growing result. Null or empty input gives
        /// null, not an empty list. Starting m at 0 adds nothing twice, because lista[0] matches
        /// itself.
        /// </summary>
        private List<Difference> SimplificaLista(List<Difference> lista)
        {
            List<Difference> slist = null;
            if(lista != null && lista.Count > 0)
            {
                slist = new List<Difference>();
                // El primero siempre existe...
                slist.Add(lista[0]);
                bool existe;
                int m = 0;
                int n = 0;
                for (m = 0; m < lista.Count; m++)
                {
                    existe = false;
                    for (n = 0; n < slist.Count; n++)
                    {
                        if (lista[m].tn1.Text == slist[n].tn1.Text && lista[m].tn2.Text == slist[n].tn2.Text)
                        {
                            existe = true;
                            break;
                        }
                    }
                    if (!existe)
                        slist.Add(lista[m]);
                }
            }
            return slist;
        }
        /// <summary>
        /// Builds a ReportDiferencia per difference and folds it into an earlier report that has
        /// the same element and attribute count when at least one attribute position agrees on name
        /// and both values. The difference's nodes then go to that earlier report. Null or empty
        /// input returns null.
        /// </summary>
        public List<ReportDiferencia> Reporte(List<Difference> _lstdif)
        {
            List<ReportDiferencia> reports = null;
            ReportDiferencia rep = null;

            if(_lstdif != null && _lstdif.Count>0)
            {
                reports = new List<ReportDiferencia>();
                foreach(Difference dif in _lstdif)
                {
                    if(dif.tn1 != null && dif.tn2 != null)
                    {
                        try
                        {
                            rep = AnalizaListaDif.ComparaSegunAttr(dif.tn1.Text, dif.tn2.Text);
                        }
                        catch { }
                    }
                    else if (dif.tn1 != null)
                    {
                        rep = AnalizaListaDif.ComparaSegunAttr(dif.tn1.Text, "");
                    }
                    else if (dif.tn2 != null)
                    {
                        rep = AnalizaListaDif.ComparaSegunAttr("", dif.tn2.Text);
                    }

                    // agregai stays true only if no earlier report absorbed this difference; the
                    // loop continues after a merge, so nodes can join more than one matching
                    // report.
                    bool agregai = true;
                    int i = 0;
                    foreach (ReportDiferencia r in reports)
                    {
                        if (r.elem == rep.elem && r.attrs.Count == rep.attrs.Count)
                        {
                            for (i = 0; i < r.attrs.Count; i++)
                            {
                                if (r.attrs[i].attr == rep.attrs[i].attr && r.attrs[i].val1 == rep.attrs[i].val1 && r.attrs[i].val2 == rep.attrs[i].val2)
                                {
                                    agregai = false;
                                    if (dif.tn1 != null) r.tn1s.Add(dif.tn1);
                                    if (dif.tn2 != null) r.tn2s.Add(dif.tn2);
                                    break;
                                }
                            }
                        }
                    }
                    if (agregai)
                    {
                        if (dif.tn1 != null) rep.tn1s.Add(dif.tn1);
                        if (dif.tn2 != null) rep.tn2s.Add(dif.tn2);
                        reports.Add(rep);
                    }
                }
            }

            return reports;
        }
        /// <summary>
        /// For the same non-empty element, attributes are walked with two cursors, which records
        /// those found only on one side or with different values and skips equal ones. For
        /// different elements only the first non-empty side is reported, as one entry keyed by its
        /// element name. Both empty gives null.
        /// </summary>
        public static ReportDiferencia ComparaSegunAttr(string t1, string t2)
        {
            ReportDiferencia rep = null;
            string elem1 = "";
            string elem2 = "";
            string[] attrval1 = new string[] { "" };
            string[] attrval2 = new string[] { "" };

            ConfigComparisonUtils.SeparaAttrs(t1, ref elem1, ref attrval1);
            ConfigComparisonUtils.SeparaAttrs(t2, ref elem2, ref attrval2);
            string name1 = "", name2 = "";
            string val1 = "", val2 = "";
            if (elem1 != "" && elem1 == elem2)
            {
                rep = new ReportDiferencia(elem1);
                if (elem1 != "#text:")
                {
                    int m = 0, n = 0;
                    while (m < attrval1.Length && n < attrval2.Length)
                    {

                        // Each result advances one or both cursors, so the walk stops once either
                        // array is used up; valigual followed by name1menor adds only (name1,
                        // val1, "") and moves m from 1 to 2 while n stays at 1.
                        switch (ConfigComparisonUtils.ComparaAttr(attrval1[m], attrval2[n], ref name1, ref name2, ref val1, ref val2))
                        {
                            case ConfigComparisonUtils.resAttr.valigual:
                                m++;
                                n++;
                                break;
                            case ConfigComparisonUtils.resAttr.name1menor:
                                rep.attrs.Add(new RepAttr(name1, val1, ""));
                                m++;
                                break;
                            case ConfigComparisonUtils.resAttr.name2menor:
                                rep.attrs.Add(new RepAttr(name2, "", val2));
                                n++;
                                break;
                            case ConfigComparisonUtils.resAttr.valdistinto:
                                rep.attrs.Add(new RepAttr(name1, val1, val2));
                                m++;
                                n++;
                                break;
                        }
                    }
                    // Leftovers remain on at most one side; if t1 had three attributes and t2 one
                    // that matched, the last two of t1 are added with an empty second value.
                    while (m < attrval1.Length)
                    {
                        ConfigComparisonUtils.SeparaNameValueAttr(attrval1[m], ref name1, ref val1);
                        rep.attrs.Add(new RepAttr(name1, val1, ""));
                        m++;
                    }
                    while (n < attrval2.Length)
                    {
                        ConfigComparisonUtils.SeparaNameValueAttr(attrval2[n], ref name2, ref val2);
                        rep.attrs.Add(new RepAttr(name2, "", val2));
                        n++;
                    }
                }
                else rep.attrs.Add(new RepAttr(elem1, attrval1[0], attrval2[0]));
            }
            else if (elem1 != "")
            {
                // This branch runs when the elements differ or elem2 is empty, and side 2 is
                // dropped even if elem2 names another element.
                rep = new ReportDiferencia(elem1);
                if (attrval1 != null) rep.attrs.Add(new RepAttr(elem1, attrval1[0], ""));
                else rep.attrs.Add(new RepAttr(elem1, "", ""));
            }
            else if (elem2 != "")
            {
                rep = new ReportDiferencia(elem2);
                if (attrval2 != null) rep.attrs.Add(new RepAttr(elem2, "", attrval2[0]));
                else rep.attrs.Add(new RepAttr(elem2, "", ""));
            }
            return rep;
        }
    }
}
