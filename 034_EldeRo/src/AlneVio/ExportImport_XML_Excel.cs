/*
 * Builds a small fixed dialog where the user picks an action (export or import) and a
 * language-file kind from two combo boxes filled from enum values, then runs the matching
 * EldeRo_xls routine when the button is clicked. The combos hold ItemObject entries pairing each
 * enum member's description with the member itself. DDX_memoria turns the current selection back
 * into the enum value, so the dispatch in ok_Click always uses what is selected at click time. The
 * helpers are static and can also fill or read other enum-backed combos.
 */
using netDxf;
using Cymemex.Common.ResourceLibrary.Translation;

namespace AlneVio;

internal class ExportImport_XML_Excel : System.Windows.Forms.Form
{
    private const int WM_NCPAINT = 133;

    /// <summary>
    /// Translated once, when the type is first used, and reused as the caption at construction and
    /// after each action.
    /// </summary>
    public static string def_text = UITextLookupConverter.Traduccion("Gestion Textos");

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern System.IntPtr GetWindowDC(System.IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern int ReleaseDC(System.IntPtr hWnd, System.IntPtr hDC);

    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
        base.WndProc(ref m);
    }

    // Código para eliminar el texto del frame.
    private const int WS_SYSMENU = 0x00080000; // WindowsConstants.WS_SYSMENU not recognized on build
                                               /// <summary>
                                               /// Las combo des de selección
                                               /// </summary>
    private System.Windows.Forms.ComboBox c_exp_imp;
    /// <summary>
    /// Each combo is filled by PonOpcionesEnCombo and read back through DDX_memoria, which expects
    /// an ItemObject to be selected.
    /// </summary>
    private System.Windows.Forms.ComboBox c_res_rel;

    /// <summary>
    /// Only holds the default value until the first click, so the combo initially selects the enum
    /// member equal to zero, if one exists.
    /// </summary>
    private ExpImp exp_imp;

    private ResRel res_rel;

    public ExportImport_XML_Excel()
    {
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        ControlBox = true;
        MinimizeBox = false;
        MaximizeBox = false;
        Text = def_text;
        ShowInTaskbar = true;

        // Passes this form and the WPF application's main window to CustomDataDxf.SetOwner before
        // any controls are created.
        CustomDataDxf.SetOwner(this, System.Windows.Application.Current.MainWindow);
        c_exp_imp = new System.Windows.Forms.ComboBox();
        c_exp_imp.Parent = this;
        c_exp_imp.Location = new System.Drawing.Point(20, 25);
        c_exp_imp.Size = new System.Drawing.Size(100, 20);
        PonOpcionesEnCombo(c_exp_imp, typeof(ExpImp), exp_imp);

        System.Windows.Forms.GroupBox group_exp_imp = new System.Windows.Forms.GroupBox();
        group_exp_imp.Parent = this;
        group_exp_imp.Location = new System.Drawing.Point(10, 10);
        group_exp_imp.Size = new System.Drawing.Size(120, 45);
        group_exp_imp.Text = "Tipo de acción";

        c_res_rel = new System.Windows.Forms.ComboBox();
        c_res_rel.Parent = this;
        c_res_rel.Location = new System.Drawing.Point(150, 25);
        c_res_rel.Size = new System.Drawing.Size(100, 20);
        PonOpcionesEnCombo(c_res_rel, typeof(ResRel), res_rel);

        System.Windows.Forms.GroupBox group_res_rel = new System.Windows.Forms.GroupBox();
        group_res_rel.Parent = this;
        group_res_rel.Location = new System.Drawing.Point(140, 10);
        group_res_rel.Size = new System.Drawing.Size(120, 45);
        group_res_rel.Text = "Tipo de fichero idioma";

        System.Windows.Forms.Button ok = new System.Windows.Forms.Button();
        ok.Parent = this;
        ok.Text = "Ejecutar acción";
        // Layout is chained off the group boxes: the button sits at top 55 + 10 = 65 and spans 120
        // + 10 + 120 = 250 pixels, covering both groups.
        ok.Location = new System.Drawing.Point(group_exp_imp.Left, group_exp_imp.Bottom + 10);
        ok.Size = new System.Drawing.Size(group_exp_imp.Width + 10 + group_res_rel.Width, 20);
        ok.Click += ok_Click;
        System.Windows.Forms.Button cancel = new System.Windows.Forms.Button();
        cancel.Parent = this;
        cancel.Text = "Salir";
        // Cancel goes below the ok button, at top 85 + 10 = 95, aligned with the right-hand group.
        cancel.Location = new System.Drawing.Point(group_res_rel.Left, ok.Bottom + 10);
        cancel.Size = new System.Drawing.Size(group_res_rel.Width, 20);
        cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        // Makes Escape act as the Salir button, since the window has no system menu to close it.
        CancelButton = cancel;
        // Width is 10 + 120 + 10 + 120 + 10 = 270; height is cancel's bottom 115 plus 10, which
        // gives 125.
        ClientSize = new System.Drawing.Size(10 + group_res_rel.Width + 10 + group_exp_imp.Width + 10, cancel.Bottom + 10);
        CenterToParent();
    }

    // Método para eliminar el texto del frame.
    protected override System.Windows.Forms.CreateParams CreateParams
    {
        get
        {
            System.Windows.Forms.CreateParams createParams = base.CreateParams;
            // Clearing the WS_SYSMENU bit from the window style leaves the caption without its
            // system menu and control buttons.
            createParams.Style = createParams.Style & ~WS_SYSMENU;
            return createParams;
        }
    }

    private void ok_Click(object sender, System.EventArgs e)
    {
        res_rel = (ResRel)DDX_memoria(c_res_rel);
        exp_imp = (ExpImp)DDX_memoria(c_exp_imp);
        // Resources and RelayTexts share one routine that receives the enum value, while the two
        // idm kinds get this form instead; any other combination does nothing.
        switch (exp_imp)
        {
            case ExpImp.Export:
                switch (res_rel)
                {
                    case ResRel.Resources:
                    case ResRel.RelayTexts:
                        EldeRo_xls.ExportLanguagesXMLToExcel(res_rel);
                        break;
                    case ResRel.nnnn_d_idm:
                        EldeRo_xls.ExportLanguages_D_IDM_ToExcel(this);
                        break;
                    case ResRel.nnnn_e_idm:
                        EldeRo_xls.ExportLanguages_E_IDM_ToExcel(this);
                        break;
                }
                break;

            case ExpImp.Import:
                switch (res_rel)
                {
                    case ResRel.Resources:
                    case ResRel.RelayTexts:
                        EldeRo_xls.ImportLanguagesXMLFromExcel(res_rel); // Impoorta xml de excel                    
                        break;
                    case ResRel.nnnn_d_idm:
                        EldeRo_xls.ImportLanguages_D_IDM_FromExcel(this);
                        break;
                    case ResRel.nnnn_e_idm:
                        EldeRo_xls.ImportLanguages_E_IDM_FromExcel(this);
                        break;
                }
                break;

        }
        // Puts the caption back to def_text once the chosen routine returns.
        Text = def_text;
    }

    public static System.Enum DDX_memoria(System.Windows.Forms.ComboBox combo)
    {
        // Casts the selected item to ItemObject, so the combo must have been filled by
        // PonOpcionesEnCombo and have an item selected.
        return (System.Enum)((ItemObject)combo.SelectedItem).ValueOfKey;
    }

    /// <summary>
    /// Mete en un combo una recopilacion de opciones
    /// </summary>
    public static void PonOpcionesEnCombo(System.Windows.Forms.ComboBox combo, System.Type tipo_enum, object valor)
    {
        // Items are added in enum declaration order with sorting off, so index k matches the
        // position in GetValues.
        System.Array Enums = System.Enum.GetValues(tipo_enum);
        int v = (int)valor;
        combo.Items.Clear();
        combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        combo.Sorted = false;
        int k = 0;
        foreach (System.Enum e in Enums)
        {
            combo.Items.Add(new ItemObject(DameEnumDescription(e, true), e));
            // Selects the item whose value equals valor; if none matches, the combo is left with
            // nothing selected.
            if (e.CompareTo(valor) == 0)
                combo.SelectedIndex = k;
            k++;
        }
    }

    public static string ObtenTextoDeOpciones(System.Type tipo_enum, object valor)
    {
        System.Array Enums = System.Enum.GetValues(tipo_enum);
        int v = (int)valor;

        foreach (System.Enum e in Enums)
        {
            if (e.CompareTo(valor) == 0)
                return DameEnumDescription(e, true);
        }
        // Returned when valor matches no member of the enum.
        return "???";
    }

    public static string DameEnumDescription(System.Enum value, bool traducir)
    {
        System.ComponentModel.DescriptionAttribute[] DescriptionAttributes;
        // Looks up the enum field by its name and reads its DescriptionAttribute; a member with no
        // description shows its identifier instead.
        DescriptionAttributes = (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute),
            false);
        if (DescriptionAttributes != null && DescriptionAttributes.Length > 0)
            return DescriptionAttributes[0].Description;
        else
            return value.ToString();
    }
}
