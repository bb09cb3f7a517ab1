/*
 * Builds a fixed-size dialog where the user edits title-block data for a set of drawing items. The
 * data covers four revision columns, each with a date, three short name fields and a change
 * comment, plus drawing-level fields for number, customer, two cancellation fields and drawing
 * name. Each input box carries an integer key in its Tag, and m_dic_tp_ied holds one key-to-text
 * dictionary per item, all seeded from the same defaults. A tree on the left groups the items.
 * Selecting a node first copies the boxes into the items of the previously selected node, then
 * loads the new node's items and paints orange-red any box whose items disagree. Accept saves the
 * current node once more and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Cymemex.Common.TracerScreen;
using System.Linq;
using EldeRo;

/// <summary>
/// The static sizes below are computed from margen in declaration order; with margen = 10 they come
/// to alto_item 20, ancho_item 60, ancho_num_rev 40, alto_num_rev 80, alto_desc_rev 50,
/// ancho_revision 100, alto_revision 130, ancho_carteles 100 and a 500 by 60 revisions header.
/// </summary>
internal class CustomDataDxf : Form

{

  /// <summary>
  /// One dictionary per entry of the constructor's list, at the same index; each maps a box's Tag
  /// key to that item's current text for the field.
  /// </summary>
  public Dictionary<int, string>[] m_dic_tp_ied;

  private static int margen = 10; // medida fundamental para el formateo del listado y su projimacion visual con otras ventanas de la apacliacion
  private static string[] carteles = new string[] { "MsgDate", "MsgDesigned", "MsgDrawn", "MsgVerified" };
  /// <summary>
  /// Must stay after carteles, because static fields are initialised in textual order and
  /// carteles.Length is read here.
  /// </summary>
  private static int num_carteles = carteles.Length;
  private static int alto_item = 2 * margen; // altura de un renglon de un cartel, de una revision o de otro item que no sea comentario

  private static int ancho_item = 3 * alto_item; // anchura de una columna de un renglo de item que no sea comentario
  private static int ancho_num_rev = 2 * alto_item; // anchura de la columna de un cartel donde se coloca el indice de una revision

  private static int alto_num_rev = num_carteles * alto_item; // altura de los renglones de los carteles que caen dentro del recuadro de una revision
  private static int ancho_desc_rev = ancho_num_rev + ancho_item; // anchura del comentario de cambio de la revision
  private static int alto_desc_rev = 2 * alto_item + alto_item / 2; // altura del comentario de cambio de la revision

  private static int alto_revision = alto_num_rev + alto_desc_rev; // altura de una revision
  private static int ancho_revision = ancho_desc_rev; // anchura de una revision

  private static int alto_carteles = alto_item; // altura que corresponde al cartel que no sea comentario
  private static int ancho_carteles = 5 * alto_item; // anchura que corresponde a cada cartel

  private static int ancho_cartel_revisiones = 5 * ancho_revision; // anchura del cartel de revisiones
  private static int alto_cartel_revisiones = 3 * alto_item; // altura del cartel de revisiones

  private static Color color_distinto = Color.OrangeRed; // color para poner en los datos controles distintos en algún plano

  private int ancho_lista = 200; // anchura del listado de planos
  /// <summary>
  /// Every editable box in creation order; both copy routines walk this list and use each box's Tag
  /// as the dictionary key.
  /// </summary>
  private List<TextBoxBase> text_boxes;
  /// <summary>
  /// Node whose items the boxes currently show; null until the first selection, and the target of
  /// the save done before switching nodes or closing.
  /// </summary>
  private TreeNode cur_node;
  #region Managed methods

  /// <summary>
  /// Window style bit for the title-bar system menu; CreateParams clears it.
  /// </summary>
  private const int WS_SYSMENU = 0x80000;

  /// <summary>
  /// Win32 SetWindowLong, used by SetOwner to change the native owner of this form.
  /// </summary>
  [System.Runtime.InteropServices.DllImport("user32.dll")]
  private static extern int SetWindowLong(System.Runtime.InteropServices.HandleRef hWnd, int nIndex, int dwNewLong);
  #endregion Managed methods
  public CustomDataDxf(List<tp_ied> l_tp_ied_dxf)
  {
    // Reading form.Handle inside SetOwner creates the native window here, before any controls are
    // added.
    SetOwner(this, System.Windows.Application.Current.MainWindow);
    // Default value for every field key; copied into each item's dictionary only once all boxes
    // have added their keys.
    Dictionary<int, string> d_init = new Dictionary<int, string>();
    this.text_boxes = new List<TextBoxBase>();
    this.FormBorderStyle = FormBorderStyle.FixedDialog;
    this.ControlBox = true;
    this.MinimizeBox = false;
    this.MaximizeBox = false;

    this.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgData");
    this.ShowInTaskbar = true;

    // TRATAMIENTO DE DATOS COMUNES EN TODOS LOS PLANOS
    int col_act = margen + ancho_lista + margen;
    // Layout starts to the right of the tree: x = 10 + 200 + 10 = 220, y = 10.
    int fil_act = margen;

    int xpos_show = col_act;
    int ypos_show = fil_act;

    // Cartel de revisiones
    Label cartel_revisiones = null;
    // Shared by the revisions header and the four revision number labels.
    Font font = new Font("ROMANS", 30);
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgReviews");
    cartel_revisiones.Font = font;
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show);
    cartel_revisiones.Size = new System.Drawing.Size(ancho_cartel_revisiones, alto_cartel_revisiones);

    // Revision columns begin below the 60 px header, at y = 70.
    ypos_show += alto_cartel_revisiones;


    DateTime dt_now = DateTime.Now;
    // Eight characters, matching the date box MaxLength of 8; in a .NET custom format each '/' is
    // replaced by the current culture's date separator.
    string str_date_now = dt_now.ToString("yy/MM/dd");
    // Cut to six characters so it fits the six-character name boxes.
    string user_name = System.Environment.UserName.Length > 6 ? System.Environment.UserName.Substring(0, 6) : System.Environment.UserName;
    // 80 + 50 = 130, equal to alto_revision; used below to place the drawing section under the
    // revision columns.
    int alto_rev = alto_num_rev + alto_desc_rev; // altura de una rev

    // Also the stride of the revision field keys; it equals num_carteles (4), which keeps keys 0
    // to 15 distinct, and the comment keys 8 * num_revisiones - r depend on it too.
    int num_revisiones = 4;

    // los datos defaults para las revisiones
    ExTextBox text_box = null;
    int num_item = 0;
    int xxpos_show;
    // Columns run left to right from the highest revision number down to revision 0, each
    // iteration moving 100 px right.
    for (int r = 0; r < num_revisiones; r++)
    {
      // num de revision
      cartel_revisiones = new Label();
      cartel_revisiones.Parent = this;
      cartel_revisiones.ForeColor = Color.Black;
      cartel_revisiones.BackColor = Color.LightGray;
      // r = 0 gives revision 3 in the leftmost column, r = 3 gives revision 0.
      int num_rev = num_revisiones - r - 1;
      cartel_revisiones.Text = num_rev.ToString();
      cartel_revisiones.Font = font;
      cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
      cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show);
      // Tall 40 x 80 label spanning the four field rows, to the left of the field boxes.
      cartel_revisiones.Size = new System.Drawing.Size(ancho_num_rev, alto_num_rev);

      xxpos_show = col_act;
      int yypos_show = ypos_show;
      // Index 0 is the date field and indices 1 to 3 the name fields, in the order of carteles.
      for (int i = 0; i < num_carteles; i++)
      {
        if (i == 0)
        {
          // The constructor argument only feeds the tooltip text; MaxLength below is what limits
          // typing, and the two are kept equal.
          text_box = new ExTextBox(8);
        }
        else
        {
          text_box = new ExTextBox(6);
        }
        text_box.Parent = this;
        text_box.BorderStyle = BorderStyle.FixedSingle;
        if (i == 0)
        {
          text_box.MaxLength = 8;
        }
        else
        {
          text_box.MaxLength = 6;
        }
        text_box.TextAlign = HorizontalAlignment.Center;

        // Boxes sit right of the number label in 20 px steps; the third field of the leftmost
        // column lands at (260, 110).
        text_box.Location = new System.Drawing.Point(xxpos_show + ancho_num_rev, yypos_show + alto_item * i);
        text_box.Size = new System.Drawing.Size(ancho_item, alto_item);
        text_box.TextChanged += t_b_TextChanged;
        // Key = revision * 4 + field, so revision 2, field 3 gives 11; revision fields occupy keys
        // 0 to 15.
        num_item = num_rev * num_revisiones + i;
        text_box.Tag = num_item;
        text_box.MouseEnter += t_b_MouseEnter;

        // Only the last column, revision 0, defaults to the current date and user name; other
        // revisions start empty.
        if (r == num_revisiones - 1)
        {
          if (i == 0)
          {
            d_init[num_item] = str_date_now;
          }
          else
          {
            d_init[num_item] = user_name;
          }
        }
        else
        {
          d_init[num_item] = new string("".ToCharArray());
        }
        this.text_boxes.Add(text_box);

      }

      // comentario revision
      text_box = new ExTextBox(40);
      text_box.Parent = this;
      text_box.BorderStyle = BorderStyle.FixedSingle;
      text_box.Multiline = true;
      text_box.MaxLength = 40;
      text_box.TextAlign = HorizontalAlignment.Center;

      // The comment box spans the whole 100 px column below the four field rows, at y = 70 + 80 =
      // 150.
      text_box.Location = new System.Drawing.Point(xxpos_show, yypos_show + alto_item * (num_carteles));
      text_box.Size = new System.Drawing.Size(ancho_desc_rev, alto_desc_rev);
      text_box.TextChanged += t_b_TextChanged;
      // Comment keys count down from 32: revision 3 (r = 0) gets 32 and revision 0 gets 29, clear
      // of keys 0 to 15 and of the drawing keys 16 to 28.
      num_item = 8 * num_revisiones - r;
      text_box.Tag = num_item;
      text_box.MouseEnter += t_b_MouseEnter;
      d_init[num_item] = new string("".ToCharArray());
      this.text_boxes.Add(text_box);

      col_act += ancho_revision;
      fil_act = margen + alto_cartel_revisiones;

      // After the last iteration xpos_show is 220 + 4 * 100 = 620, the x of the caption column
      // below.
      xpos_show += ancho_revision;
      ypos_show = margen + alto_cartel_revisiones;
    }
    
    // cartel general
    for (int i = 0; i < num_carteles; i++)
    {
      // Row captions right of the revision columns, 100 x 20 each at y = 70 + 20 * i, level with
      // the matching field box of every column.
      cartel_revisiones = new Label();
      cartel_revisiones.Parent = this;
      cartel_revisiones.ForeColor = Color.Black;
      cartel_revisiones.BackColor = Color.LightGray;
      cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion(carteles[i]);
      cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
      cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show + alto_item * (i));
      cartel_revisiones.Size = new System.Drawing.Size(ancho_carteles, alto_carteles);
    }

    // el de comentarios
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgComments");
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.TopCenter;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    // Caption for the comment row, the same 50 px height as the comment boxes.
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show + alto_item * (num_carteles));
    cartel_revisiones.Size = new System.Drawing.Size(ancho_carteles, alto_desc_rev);

    // TRATAMIENTO DE DATOS DEL PLANO

    col_act = margen + ancho_lista + margen;
    // The drawing section starts below the revision block: 10 + 60 + 130 + 10 = 210.
    fil_act = margen + alto_cartel_revisiones + alto_rev + margen;

    xpos_show = col_act;
    ypos_show = fil_act;

    // num del plano
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgDrawingNumber") + ":";
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.TopCenter;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show);
    // 140 x 40 caption; the masked box takes the 20 px row under it, at y = 250.
    cartel_revisiones.Size = new System.Drawing.Size(ancho_num_rev + ancho_item + ancho_num_rev, 2 * alto_item);

    // Each '0' requires a digit; Overwrite mode replaces characters instead of shifting them, and
    // the key's default is the mask text.
    ExMaskedTextBox text_box_mask = new ExMaskedTextBox("0000/0000");
    text_box_mask.Parent = this;
    text_box_mask.TextAlign = HorizontalAlignment.Center;
    text_box_mask.MaxLength = 9;
    text_box_mask.InsertKeyMode = InsertKeyMode.Overwrite;
    text_box_mask.BorderStyle = BorderStyle.FixedSingle;
    text_box_mask.Location = new System.Drawing.Point(xpos_show, ypos_show + 2 * alto_item);
    text_box_mask.Size = new System.Drawing.Size(cartel_revisiones.Width, alto_item);
    text_box_mask.TextChanged += t_b_TextChanged;
    num_item = 21;
    text_box_mask.Tag = num_item;
    d_init[num_item] = "0000/0000";
    this.text_boxes.Add(text_box_mask);


    // Customer, cancellation and drawing fields continue at x = 220 + 140 = 360.
    xpos_show += text_box_mask.Width;

    // customer
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgCustomer") + ":";
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show);
    cartel_revisiones.Size = new System.Drawing.Size(ancho_item + ancho_num_rev, alto_item);



    text_box = new ExTextBox(20);
    text_box.Parent = this;
    text_box.BorderStyle = BorderStyle.FixedSingle;
    text_box.MaxLength = 20;
    text_box.TextAlign = HorizontalAlignment.Left;

    text_box.Location = new System.Drawing.Point(xpos_show + ancho_item + ancho_num_rev, ypos_show);
    // Width 60 + 100 + 100 = 260 puts the right edge at 460 + 260 = 720, flush with the caption
    // column.
    text_box.Size = new System.Drawing.Size(ancho_item + ancho_revision + ancho_carteles, alto_item);
    text_box.TextChanged += t_b_TextChanged;
    num_item = 16;
    text_box.Tag = num_item;
    text_box.MouseEnter += t_b_MouseEnter;
    d_init[num_item] = new string("".ToCharArray());
    // This text differs from the dictionary default until a node's data is loaded into the boxes,
    // which replaces it with the stored value.
    text_box.Text = "a" + num_item.ToString();
    this.text_boxes.Add(text_box);


    // cancelado cliente
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgCancela");
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show + alto_item);
    cartel_revisiones.Size = new System.Drawing.Size(ancho_item, alto_item);


    text_box = new ExTextBox(12);
    text_box.Parent = this;
    text_box.BorderStyle = BorderStyle.FixedSingle;
    text_box.MaxLength = 12;
    text_box.TextAlign = HorizontalAlignment.Left;

    text_box.Location = new System.Drawing.Point(xpos_show + ancho_item, ypos_show + alto_item);
    // The two cancellation fields split 60 + 200 + 100 = 360 px into halves of 180; after the 60
    // px caption this box gets 120 px.
    text_box.Size = new System.Drawing.Size((ancho_item + 2 * ancho_revision + ancho_carteles) / 2 - (ancho_item), alto_item);
    text_box.TextChanged += t_b_TextChanged;
    num_item = 27;
    text_box.Tag = num_item;
    text_box.MouseEnter += t_b_MouseEnter;
    d_init[num_item] = new string("".ToCharArray());
    text_box.Text = "a" + num_item.ToString();
    this.text_boxes.Add(text_box);
    // Keeps x = 360 so the drawing row can return to it after the 180 px shift.
    xxpos_show = xpos_show;
    xpos_show += (ancho_item + 2 * ancho_revision + ancho_carteles) / 2;

    // cancelado
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgCancelled");
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show + alto_item);
    cartel_revisiones.Size = new System.Drawing.Size(ancho_item + alto_item, alto_item);


    text_box = new ExTextBox(12);
    text_box.Parent = this;
    text_box.BorderStyle = BorderStyle.FixedSingle;
    text_box.MaxLength = 12;
    text_box.TextAlign = HorizontalAlignment.Left;

    text_box.Location = new System.Drawing.Point(xpos_show + ancho_item + alto_item, ypos_show + alto_item);
    // 180 - 80 = 100 px box, ending at 620 + 100 = 720.
    text_box.Size = new System.Drawing.Size((ancho_item + 2 * ancho_revision + ancho_carteles) / 2 - (ancho_item + alto_item), alto_item);
    text_box.TextChanged += t_b_TextChanged;
    num_item = 28;
    text_box.Tag = num_item;
    text_box.MouseEnter += t_b_MouseEnter;
    d_init[num_item] = new string("".ToCharArray());
    text_box.Text = "a" + num_item.ToString();
    this.text_boxes.Add(text_box);
    xpos_show = xxpos_show;

    // drawing
    cartel_revisiones = new Label();
    cartel_revisiones.Parent = this;
    cartel_revisiones.ForeColor = Color.Black;
    cartel_revisiones.BackColor = Color.LightGray;
    cartel_revisiones.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgDrawingNo");
    cartel_revisiones.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    cartel_revisiones.BorderStyle = BorderStyle.FixedSingle;
    cartel_revisiones.Location = new System.Drawing.Point(xpos_show, ypos_show + 2 * alto_item);
    cartel_revisiones.Size = new System.Drawing.Size(ancho_item + ancho_num_rev, alto_item);



    text_box = new ExTextBox(20);
    text_box.Parent = this;
    text_box.BorderStyle = BorderStyle.FixedSingle;
    text_box.MaxLength = 20;
    text_box.TextAlign = HorizontalAlignment.Left;

    // Same geometry as the customer box two rows up, ending at x = 720.
    text_box.Location = new System.Drawing.Point(xpos_show + ancho_item + ancho_num_rev, ypos_show + 2 * alto_item);
    text_box.Size = new System.Drawing.Size(ancho_item + ancho_revision + ancho_carteles, alto_item);
    text_box.TextChanged += t_b_TextChanged;
    num_item = 25;
    text_box.Tag = num_item;
    text_box.MouseEnter += t_b_MouseEnter;
    d_init[num_item] = new string("".ToCharArray());
    text_box.Text = "a" + num_item.ToString();
    this.text_boxes.Add(text_box);

    System.Windows.Forms.Button b = new System.Windows.Forms.Button();
    b.Parent = this;
    b.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
    b.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Accept");
    // Sits under the caption column at (620, 280); its bottom at 300 lines up with the tree's
    // bottom.
    b.Location = new System.Drawing.Point(xpos_show + ancho_item + 2 * ancho_revision, ypos_show + 3 * alto_item + margen);
    b.Size = new System.Drawing.Size(ancho_carteles, alto_item);
    b.Click += new System.EventHandler(b_t_Click);


    // One dictionary per input item, indexed like the list.
    this.m_dic_tp_ied = new Dictionary<int, string>[l_tp_ied_dxf.Count];

    for (int i = 0; i < this.m_dic_tp_ied.Length; i++)
    {
      // The copy gives each item its own dictionary, so writes for one item do not reach the
      // others, and every box's Tag is present as a key for the lookups when loading.
      this.m_dic_tp_ied[i] = new Dictionary<int, string>(d_init);
    }

    TreeView tv = new TreeView();
    tv.Parent = this;
    tv.Enabled = true;
    tv.Location = new System.Drawing.Point(margen, margen);
    // 20 * 4 + 50 + 60 + 10 + 60 + 10 + 20 = 290, so the tree spans y 10 to 300, the full height
    // of both sections.
    int alto_list = alto_item * num_carteles + alto_desc_rev + alto_cartel_revisiones + margen + 3 * alto_item + margen + alto_item;
    tv.Size = new System.Drawing.Size(this.ancho_lista, alto_list);


    // Builds three levels: one root holding every index, one child per distinct ied.Id, and under
    // each child one node per distinct path segment.
    for (int i = 0; i < l_tp_ied_dxf.Count; i++)
    {
      TreeNode n_file;
      // The root is created for the first item; later items append their index to its Tag list.
      if (tv.GetNodeCount(true) == 0)
      {
        n_file = new TreeNode();
        n_file.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgDrawings");
        n_file.Tag = new List<int>();
        (n_file.Tag as List<int>).Add(i);
        tv.Nodes.Add(n_file);
      }
      else
      {
        n_file = tv.Nodes[0];
        (n_file.Tag as List<int>).Add(i);
      }

      // Filled by a linear search by Name for an existing group with this ied.Id.
      TreeNode n_tid = null;
      // ver si ya existe el nodo del tipo de ied
      for (int j = 0; j < n_file.Nodes.Count; j++)
      {
        TreeNode n_node_tid = n_file.Nodes[j];
        if (n_node_tid.Name == l_tp_ied_dxf[i].ied.Id)
        {
          n_tid = n_node_tid;
          break;
        }
      }
      if (n_tid == null)
      {
        n_tid = new TreeNode();
        n_tid.Text = l_tp_ied_dxf[i].ied.GenericDesc;
        // Name holds the Id used in the lookup above while Text shows GenericDesc, taken from the
        // first item of each Id.
        n_tid.Name = l_tp_ied_dxf[i].ied.Id;
        n_tid.Tag = new List<int>();
        n_file.Nodes.Add(n_tid);
      }
      (n_tid.Tag as List<int>).Add(i);

      // generar el nodo padre del planos con tid
      TreeNode n_dxf = new TreeNode();

      // Node text is the third backslash-separated segment of path_listado_destino, so "a\b\c\d"
      // gives "c"; the path needs at least two backslashes or the index throws.
      n_dxf.Text = l_tp_ied_dxf[i].path_listado_destino.Split("\\".ToArray())[2];
      n_dxf.Name = n_dxf.Text;

      // An item whose segment already exists under this group adds no node and is not added to the
      // existing node's list, so that node refers only to the first such item.
      if (!n_tid.Nodes.ContainsKey(n_dxf.Name))
      {
        n_dxf.Tag = new List<int>();
        (n_dxf.Tag as List<int>).Add(i);
        n_tid.Nodes.Add(n_dxf);
      }
    }

    TracerScreen.WriteLine("{0}", tv.Nodes.Count);
    // Keeps the selected node highlighted while focus is in a text box, so it stays visible which
    // items are being edited.
    tv.HideSelection = false;
    // Subscribed before SelectedNode is set below, so the initial selection can load the root's
    // data.
    tv.AfterSelect += tv_AfterSelect;
    tv.ExpandAll();

    tv.Select();
    tv.Focus();
    // Requires at least one item, since with an empty list there is no root to index; the root
    // shows the values common to all items.
    tv.SelectedNode = tv.Nodes[0];

    // 10 + 200 + 10 + 400 + 100 + 10 = 730 wide by 10 + 290 + 10 = 310 high.
    this.ClientSize = new System.Drawing.Size(margen + ancho_lista + margen + 4 * ancho_revision + ancho_carteles + margen, margen + alto_list + margen);
    this.CenterToParent();
  }
  /// <summary>
  /// Creates a new ToolTip on each entry showing the box's limit, such as "max 20 cars"; it casts
  /// the sender to ExTextBox, so it is attached only to those boxes and not to the masked box.
  /// </summary>
  private void t_b_MouseEnter(object sender, EventArgs e)
  {
    ToolTip tip = new ToolTip();
    tip.IsBalloon = true;
    tip.AutoPopDelay = 5000;
    tip.InitialDelay = 500;
    tip.ReshowDelay = 500;
    tip.ShowAlways = true; // Force the ToolTip text to be displayed whether or not the associated control is active.

    ExTextBox c = sender as ExTextBox;
    string msg = "max " + c.str_num_cars + " cars";
    tip.SetToolTip(sender as Control, msg);
  }
  /// <summary>
  /// Clearing WS_SYSMENU removes the title-bar system menu and its close button even though
  /// ControlBox is true.
  /// </summary>
  protected override CreateParams CreateParams
  {
    get
    {
      CreateParams createParams = base.CreateParams;
      createParams.Style &= ~WS_SYSMENU;
      return createParams;
    }
  }

  /// <summary>
  /// Saves the boxes into the current node's items first, so edits made since the last node change
  /// reach m_dic_tp_ied.
  /// </summary>
  private void b_t_Click(object sender, EventArgs e)
  {
    if (cur_node != null)
    {
      CogerDatos(cur_node);
    }
    Close();
  }
  /// <summary>
  /// The old node's items must be saved before the new node's values are written into the boxes; in
  /// the other order the new values would be copied into the old items.
  /// </summary>
  private void tv_AfterSelect(object sender, TreeViewEventArgs e)
  {

    TreeNode new_node = e.Node;
    if (cur_node != null)
    {
      TracerScreen.WriteLine("old handle={0}, new handle={1}", cur_node.Handle, new_node.Handle);
    }
    if (cur_node != null)
    {
      CogerDatos(cur_node);
    }

    this.MostrarDatos(new_node);
    cur_node = new_node;
  }

  /// <summary>
  /// Saves the screen into every item listed in the node's Tag: all items for the root, every item
  /// of one ied type for a group node.
  /// </summary>
  private void CogerDatos(TreeNode tn)
  {
    List<int> planos = tn.Tag as List<int>;
    this.DatosPlanosDePantallaAMemoria(planos);
  }

  /// <summary>
  /// Each box not painted orange-red writes its Text under its Tag key into every listed item;
  /// customer "X" with planos {0, 2} sets key 16 to "X" for items 0 and 2. Orange-red boxes are
  /// skipped, so each item keeps its own differing value.
  /// </summary>
  private void DatosPlanosDePantallaAMemoria(List<int> planos)
  {
    // copiar los datos siempre menos los que ya estan marcados con color distinto (pues es un valor que no es igual en algún plano)
    for (int t = 0; t < this.text_boxes.Count; t++)
    {
      if (this.text_boxes[t] is ExTextBox)
      {
        if ((this.text_boxes[t] as ExTextBox).BackColor == CustomDataDxf.color_distinto) continue;
      }
      else if (this.text_boxes[t] is ExMaskedTextBox)
      {
        if ((this.text_boxes[t] as ExMaskedTextBox).BackColor == CustomDataDxf.color_distinto) continue;
      }
      string s = this.text_boxes[t].Text;
      int n = (int)this.text_boxes[t].Tag;
      for (int p = 0; p < planos.Count; p++)
      {
        this.m_dic_tp_ied[planos[p]][n] = s;
      }
    }
  }

  private void MostrarDatos(TreeNode tn)
  {
    List<int> planos = tn.Tag as List<int>;
    this.DatosPlanosDeMemoriaAPantalla(planos);
  }

  /// <summary>
  /// The first item sets each box's text and colour; later items only compare, so customers "X",
  /// "X", "Y" leave the box showing "X" and turn it orange-red at the third item. With an empty
  /// list the boxes keep their previous text and colour.
  /// </summary>
  private void DatosPlanosDeMemoriaAPantalla(List<int> planos)
  {
    // para todos los datos de entrada de pantalla ver si los planos seleccionados tienen el mismo dato
    // y poner ese  dato el el campo correspondiente
    // si no todos >> poner color distincto en el campo
    for (int j = 0; j < planos.Count; j++)
    {
      for (int t = 0; t < this.text_boxes.Count; t++)
      {
        int n = (int)this.text_boxes[t].Tag;
        string s_cur = this.m_dic_tp_ied[planos[j]][n];
        if (j == 0)
        {
          if (this.text_boxes[t] is ExTextBox)
          {
            (this.text_boxes[t] as ExTextBox).BackColor = System.Drawing.Color.White;
          }
          else if (this.text_boxes[t] is ExMaskedTextBox)
          {
            (this.text_boxes[t] as ExMaskedTextBox).BackColor = System.Drawing.Color.White;
          }
          // Assigning Text raises TextChanged, whose handler also sets white, so the orange-red
          // mark must come after this, from the later items.
          this.text_boxes[t].Text = s_cur;

        }
        else if (this.text_boxes[t].Text != s_cur)
        {
          if (this.text_boxes[t] is ExTextBox)
          {
            (this.text_boxes[t] as ExTextBox).BackColor = CustomDataDxf.color_distinto;
          }
          else if (this.text_boxes[t] is ExMaskedTextBox)
          {
            (this.text_boxes[t] as ExMaskedTextBox).BackColor = CustomDataDxf.color_distinto;
          }
        }
      }
    }

  }

  /// <summary>
  /// A user edit clears the orange-red mark, so the next save writes the new text to every item of
  /// the node; Text assignments while loading raise it as well.
  /// </summary>
  private void t_b_TextChanged(object sender, EventArgs e)
  {
    if (sender is ExTextBox)
    {
      (sender as ExTextBox).BackColor = System.Drawing.Color.White;
    }
    else if (sender is ExMaskedTextBox)
    {
      (sender as ExMaskedTextBox).BackColor = System.Drawing.Color.White;
    }
  }

  /// <summary>
  /// Sets the native owner of a WinForms form to a WPF window; index -8 is the Win32 GWL_HWNDPARENT
  /// slot, which for a top-level window holds its owner.
  /// </summary>
  public static void SetOwner(System.Windows.Forms.Form form, System.Windows.Window owner)
  {
    System.Windows.Interop.WindowInteropHelper helper =
    new System.Windows.Interop.WindowInteropHelper(owner);

    SetWindowLong(new System.Runtime.InteropServices.HandleRef(form,
        form.Handle), -8, helper.Handle.ToInt32());
  }
}
