/*
 * Resolves colon-separated image references into WPF elements, sizes, bitmaps and files, and packs
 * bitmaps into 1-bit-per-pixel byte lists for a display. GetInfoFromRef splits each reference into
 * a type, an origin and a value: one part is an internal SVG, three parts are type:origin:value,
 * and any other count is rejected. Raster and SVG files are looked up under
 * GlobalVariables.IToolTempImagesFolderPath, catalog figures come from the default catalog, and
 * accessory SVGs are drawn through the callback set by SetDrawSVGCallback. Export methods render
 * an element to a bitmap through a hidden window and encode it as BMP, GIF or PNG. PasarBmpALst
 * draws the image onto a square byte canvas and uses the shared bBase array, which InitBase sizes
 * or clears, as the display background between calls.
 */
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;

#nullable disable
namespace Cymemex.Common.ResourceLibrary;

public static class CYMEMEX_HMI_ImgMngr
{
  /// <summary>
  /// Drawing function for Accessories SVG references. Its arguments are the full reference, the
  /// background brush, the foreground brush and the monochrome flag. While it is null, those
  /// references give null from GetFrameworkElementFromReference.
  /// </summary>
  private static Func<string, Brush, Brush, bool, FrameworkElement> cbDrawSVGFromHMI = null;
  private static byte[] BytesBMPRaw = new byte[0];
  /// <summary>
  /// Maps a bit index 0..7 to the shift that esta_a_uno uses. Index 0 therefore tests the most
  /// significant bit of a byte and index 7 the least, which matches the MSB-first packing in
  /// PasarBmpALst.
  /// </summary>
  private static int[] espejo = new int[8]
  {
    7,
    6,
    5,
    4,
    3,
    2,
    1,
    0
  };
  /// <summary>
  /// Square byte canvas shared across calls to PasarBmpALst, one byte per pixel, indexed [row,
  /// column]. On a vertical display, a call with No_hay_base copies its canvas into it. A call
  /// without No_hay_base reads it back to fill the rows that 8-row alignment adds around the image.
  /// InitBase allocates or clears it.
  /// </summary>
  public static byte[,] bBase;

  /// <summary>
  /// Stores the drawing function for Accessories SVG references. A later call replaces the earlier
  /// one, and passing null turns that path off.
  /// </summary>
  public static void SetDrawSVGCallback(Func<string, Brush, Brush, bool, FrameworkElement> DrawSVGFromHMIFunc)
  {
    CYMEMEX_HMI_ImgMngr.cbDrawSVGFromHMI = DrawSVGFromHMIFunc;
  }

  /// <summary>
  /// Shorthand with a black background, a white foreground and no monochrome conversion.
  /// </summary>
  public static FrameworkElement GetFrameworkElementFromReference(string Ref)
  {
    return CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(Ref, Brushes.Black, Brushes.White, false);
  }

  /// <summary>
  /// Resolves a reference to a displayable element. An unparsable reference gives null. SVG
  /// references branch on origin: Accessories goes through the callback, Catalog reads the default
  /// catalog and looks up valRef, and Internal gives null. Image references are read from the temp
  /// images folder, SVG files as figures and other files as bitmaps. A missing bitmap is logged and
  /// replaced by the not-found picture.
  /// </summary>
  public static FrameworkElement GetFrameworkElementFromReference(
    string Ref,
    Brush bkColor,
    Brush fgColor,
    bool flgMono)
  {
    CYMEMEX_HMI_ImgMngr.imgOrigen origen;
    CYMEMEX_HMI_ImgMngr.imgType type;
    string valRef;
    if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(Ref, out type, out origen, out valRef))
      return null;
    // A type that is neither Image nor SVG, such as Undefined from an unknown prefix word, skips
    // both branches and ends at the not-found picture below.
    if (type != CYMEMEX_HMI_ImgMngr.imgType.Image)
    {
      if (type == CYMEMEX_HMI_ImgMngr.imgType.SVG)
      {
        FrameworkElement el = null;
        switch (origen)
        {
          case CYMEMEX_HMI_ImgMngr.imgOrigen.Accessories:
            if (CYMEMEX_HMI_ImgMngr.cbDrawSVGFromHMI != null)
            {
              el = CYMEMEX_HMI_ImgMngr.cbDrawSVGFromHMI(Ref, bkColor, fgColor, flgMono);
              break;
            }
            break;
          case CYMEMEX_HMI_ImgMngr.imgOrigen.Catalog:
            // A new Catalog is read from disk for every catalog reference, so repeated calls each
            // pay for the read.
            Catalog catalog = new Catalog();
            if (!Catalog_Mngr.ReadCatalog(catalog, Constants.DefaultCatalogFullName))
            {
              // A catalog that can't be read gives null, not the not-found picture.
              CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetFrameworkElementFromReference: error loading catalog <" + origen.ToString() + ">", null);
              return null;
            }
            // Passing origin Catalog makes the lookup search the catalog by valRef and name the
            // resulting figure after it.
            el = CYMEMEX_HMI_ImgMngr.GetSVGAsFrameworkElement(catalog, origen, valRef, bkColor, fgColor, flgMono);
            break;
          case CYMEMEX_HMI_ImgMngr.imgOrigen.Internal:
            break;
        }
        return el;
      }
    }
    else
    {
      // An image reference whose value ends in .svg is parsed into a figure rather than decoded as
      // a bitmap.
      if (CYMEMEX_HMI_ImgMngr.IsSVGFile(valRef))
      {
        // A failed parse gives null here, unlike a missing raster file, which gets the not-found
        // picture.
        AnyFigure svgFile2AnyFig = SVG_Mngr.LoadSVGFile2AnyFig(valRef);
        return svgFile2AnyFig != null ? new AnyGraphFigure(svgFile2AnyFig) : (FrameworkElement) null;
      }
      // Every other extension is treated as a raster file relative to the temp images folder. With
      // flgMono, an image that isn't already Indexed1 is converted to the black-and-white palette.
      FrameworkElement frameworkElement = CYMEMEX_HMI_ImgMngr.GetImageFileAsFrameworkElement(GlobalVariables.IToolTempImagesFolderPath + valRef, flgMono);
      // Nearest-neighbour scaling keeps pixel edges sharp when the image is enlarged, which suits
      // small monochrome pictures.
      RenderOptions.SetBitmapScalingMode(frameworkElement, BitmapScalingMode.NearestNeighbor);
      if (frameworkElement != null)
        return frameworkElement;
      CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetFrameworkElementFromReference: <" + GlobalVariables.IToolTempImagesFolderPath + valRef + "> not found", null);
    }
    // Reached for an Image reference whose bitmap element couldn't be produced, or for a type
    // outside Image and SVG.
    return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
  }

  /// <summary>
  /// Checks that an image file behind a reference is present. Any well-formed reference that isn't
  /// Image:File gives true without touching the disk. An Image:File reference gives true when its
  /// file exists in the temp images folder. A malformed reference gives false without a message. A
  /// missing file is passed to ThrowErrorDeveloper with its full path before false.
  /// </summary>
  public static bool IsImageFileFoundOrNotFile(string Ref)
  {
    CYMEMEX_HMI_ImgMngr.imgOrigen origen;
    CYMEMEX_HMI_ImgMngr.imgType type;
    string valRef;
    if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(Ref, out type, out origen, out valRef))
      return false;
    if (type != CYMEMEX_HMI_ImgMngr.imgType.Image || origen != CYMEMEX_HMI_ImgMngr.imgOrigen.File)
      return true;
    if (File.Exists(GlobalVariables.IToolTempImagesFolderPath + valRef))
      return true;
    CentralConsoleAndErrorManager.ThrowErrorDeveloper("IsImageFileNotFound - image not found! <" + GlobalVariables.IToolTempImagesFolderPath + valRef + ">");
    return false;
  }

  /// <summary>
  /// Gives the display size of an Image:File reference. 50x50 is returned, after a developer error,
  /// when the reference can't be parsed, names another origin or names another type. SVG files give
  /// the figure size, or the pixel size of the linked image when the SVG wraps exactly one such
  /// image. Raster files give their rounded width and height, or 0x0 when they can't be read.
  /// </summary>
  public static System.Windows.Size GetFrameworkElementSizeFromRef2File(string Ref)
  {
    System.Windows.Size size = new System.Windows.Size(50.0, 50.0);
    CYMEMEX_HMI_ImgMngr.imgOrigen origen;
    CYMEMEX_HMI_ImgMngr.imgType type;
    string valRef;
    if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(Ref, out type, out origen, out valRef))
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetFrameworkElementSizeFromRef - image format error <" + Ref + ">");
      return size;
    }
    // Only File origin is measured; catalog and internal figures keep the 50x50 fallback.
    if (origen != CYMEMEX_HMI_ImgMngr.imgOrigen.File)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetFrameworkElementSizeFromRef - unhandled image source <" + Ref + ">");
      return size;
    }
    if (type == CYMEMEX_HMI_ImgMngr.imgType.Image)
    {
      if (CYMEMEX_HMI_ImgMngr.IsSVGFile(Ref))
        CYMEMEX_HMI_ImgMngr.ModifyViewportSizeInTempSVGFileIfNecessary(valRef, ref size);
      else
        size = CYMEMEX_HMI_ImgMngr.GetImageSizeFromImageFile(GlobalVariables.IToolTempImagesFolderPath + valRef);
    }
    else
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetFrameworkElementSizeFromRef - unhandled image format <" + Ref + ">");
    return size;
  }

  /// <summary>
  /// Runs the viewport adjustment using only the file name of fullFile, without its folder, and
  /// returns that name joined to the temp images folder. The measured size is not passed back to
  /// the caller.
  /// </summary>
  public static string ModifyViewportSizeInSVGFileIfNecessary(string fullFile)
  {
    System.Windows.Size sz = new System.Windows.Size(0.0, 0.0);
    string fileName = CYMEMEX_Path.ExtractFilenameFromFullPath(fullFile);
    CYMEMEX_HMI_ImgMngr.ModifyViewportSizeInTempSVGFileIfNecessary(fileName, ref sz);
    return GlobalVariables.IToolTempImagesFolderPath + fileName;
  }

  /// <summary>
  /// Lists, lower-cased, the Source of every image component in an SVG that isn't embedded data,
  /// that is, the external files the SVG links to. A load failure is reported and gives an empty
  /// list. An exception is reported and gives the entries gathered so far.
  /// </summary>
  public static List<string> GetInternalImagesReference(string fileName)
  {
    List<string> imagesReference = new List<string>();
    string folder = CYMEMEX_Path.ExtractPathFromFullPath(fileName);
    string fullName = null;
    string Extension = null;
    // The file is reloaded as a name plus extension with its folder passed separately, so the
    // loader resolves it in that folder.
    CYMEMEX_Path.SplitExtensionFromFilename(fileName, ref fullName, ref Extension);
    try
    {
      AnyFigure svgFile2AnyFig = SVG_Mngr.LoadSVGFile2AnyFig(fullName + "." + Extension, folder + "\\");
      if (svgFile2AnyFig == null)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetInternalImagesReference - error loading svg file <" + fileName + ">");
        return imagesReference;
      }
      for (int index = 0; index < svgFile2AnyFig.ListaComponentes.Count; ++index)
      {
        // Only Comp_Image components count. Embedded sources are skipped because they carry their
        // data inline and name no file.
        if (svgFile2AnyFig.ListaComponentes[index] is Comp_Image && !CYMEMEX_HMI_ImgMngr.IsEmbeddedImage((svgFile2AnyFig.ListaComponentes[index] as Comp_Image).Source))
          imagesReference.Add((svgFile2AnyFig.ListaComponentes[index] as Comp_Image).Source.ToLower());
      }
    }
    catch (Exception ex)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetInternalImagesReference -  <" + fileName + "> " + ex.Message);
    }
    return imagesReference;
  }

  /// <summary>
  /// Reads an SVG and puts its figure size in sz. When the figure is a single linked (not embedded)
  /// image, that image is copied to the temp folder and measured. The SVG's viewBox and image size
  /// are then set to the measured size, the SVG is saved into the temp images folder under
  /// fileName, and sz takes that size. Any other figure is left as it is on disk.
  /// </summary>
  public static void ModifyViewportSizeInTempSVGFileIfNecessary(
    string fileName,
    ref System.Windows.Size sz)
  {
    AnyFigure svgFile2AnyFig = SVG_Mngr.LoadSVGFile2AnyFig(fileName);
    if (svgFile2AnyFig == null)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetFrameworkElementSizeFromRef - error loading svg file <" + fileName + ">");
    }
    else
    {
      // sz holds the figure's own size from here on, so every later early return still gives a
      // usable size.
      sz.Width = svgFile2AnyFig.Siz.Width;
      sz.Height = svgFile2AnyFig.Siz.Height;
      try
      {
        // Only a figure made of exactly one non-embedded Comp_Image is rewritten; anything else
        // keeps the figure size already in sz.
        if (svgFile2AnyFig.ListaComponentes.Count != 1 || !(svgFile2AnyFig.ListaComponentes[0] is Comp_Image) || CYMEMEX_HMI_ImgMngr.IsEmbeddedImage((svgFile2AnyFig.ListaComponentes[0] as Comp_Image).Source))
          return;
        string imgFullPath = (svgFile2AnyFig.ListaComponentes[0] as Comp_Image).Source;
        // A source without a backslash is a bare name and is taken relative to the temp images
        // folder. A source with a backslash is used as a path.
        if (!imgFullPath.Contains("\\"))
          imgFullPath = GlobalVariables.IToolTempImagesFolderPath + imgFullPath;
        if (!File.Exists(imgFullPath))
        {
          CentralConsoleAndErrorManager.ThrowWarning(imgFullPath + " " + UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"));
        }
        else
        {
          string tmpImgFullPath = CYMEMEX_Path.CopyImageFile2TempDir(imgFullPath);
          // A null result from the temp copy is reported with the same file-not-found warning as a
          // missing source.
          if (tmpImgFullPath != null)
          {
            System.Windows.Size imageSizeFromImageFile = CYMEMEX_HMI_ImgMngr.GetImageSizeFromImageFile(tmpImgFullPath);
            // Both the viewBox and the image component take the pixel size, so the saved SVG shows
            // the image at its natural size.
            svgFile2AnyFig.SetViewBoxParam(imageSizeFromImageFile);
            (svgFile2AnyFig.ListaComponentes[0] as Comp_Image).ImgSize = imageSizeFromImageFile;
            // The rewritten SVG is saved under fileName in the temp images folder.
            SVG_Mngr.SaveAnyFig2SVGFile(GlobalVariables.IToolTempImagesFolderPath + fileName, svgFile2AnyFig);
            sz.Width = imageSizeFromImageFile.Width;
            sz.Height = imageSizeFromImageFile.Height;
            return;
          }
          CentralConsoleAndErrorManager.ThrowWarning(imgFullPath + " " + UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"));
        }
      }
      catch (Exception ex)
      {
        // Exceptions from the rewrite are logged, and sz keeps whatever value it had reached
        // before the failure.
        CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "ModifyViewportSizeInSVGFileIfNecessary exception: " + ex.Message, null);
      }
    }
  }

  /// <summary>
  /// Wraps a raster file in a new SVG holding one image component sized to the image's pixels, and
  /// saves it under path. fileRef needs at least three colon parts, and the third is the file name.
  /// For example, image:file:logo.png reads path plus LOGO.PNG and writes path plus LOGO.svg.
  /// Returns the SVG name, or an empty string after any exception, such as a reference with fewer
  /// than three parts.
  /// </summary>
  public static string SaveBMPFile2SVGFile(string fileRef, string path)
  {
    try
    {
      string[] strArray = fileRef.ToString().Split(':');
      string imgFullPath = path + strArray[2].ToUpper();
      string imgName = strArray[2];
      // The extension is replaced on the upper-cased name, so only .BMP, .PNG, .GIF and .JPG are
      // swapped for .svg. The base name stays upper case, for example logo.png becomes LOGO.svg.
      string upperName = strArray[2].ToUpper().Replace(".BMP", ".svg");
      string svgFilename = (upperName.Replace(".PNG", ".svg").Replace(".GIF", ".svg")).Replace(".JPG", ".svg");
      string filename = path + svgFilename;
      System.Windows.Size imageSizeFromImageFile = CYMEMEX_HMI_ImgMngr.GetImageSizeFromImageFile(imgFullPath);
      AnyFigure anyFig = new AnyFigure("", "");
      // The image component sits at the origin with the measured pixel size and refers to the
      // image by its name as given in the reference.
      anyFig.AddConstructorImage(new System.Windows.Point(0.0, 0.0), imageSizeFromImageFile, ref imgName);
      anyFig.SetViewBoxParam(imageSizeFromImageFile);
      (anyFig.ListaComponentes[0] as Comp_Image).ImgSize = imageSizeFromImageFile;
      SVG_Mngr.SaveAnyFig2SVGFile(filename, anyFig);
      return svgFilename;
    }
    catch (Exception ex)
    {
      CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "SaveImage2SVGFile exception: " + ex.Message, null);
    }
    return "";
  }

  /// <summary>
  /// An embedded source is recognised by either prefix. The data prefix is compared after
  /// lower-casing the source; the temp-file prefix is compared case-sensitively. A null or empty
  /// source is not embedded.
  /// </summary>
  public static bool IsEmbeddedImage(string ImgSource)
  {
    return !string.IsNullOrEmpty(ImgSource) && (ImgSource.ToLower().StartsWith(Constants.prefixEmbebedImgData) || ImgSource.StartsWith(Constants.prefixEmbebedImgTempFile));
  }

  /// <summary>
  /// Builds an Image of the requested width and height for an existing file, named defaultImgName,
  /// centred and uniformly stretched. With monochrome, an image that isn't already Indexed1 is
  /// converted. Returns null when the file doesn't exist.
  /// </summary>
  public static Image GetImageFromFullPath(
    string fullFilename,
    string defaultImgName,
    bool monochrome,
    double width,
    double height)
  {
    Image img;
    if (!File.Exists(fullFilename))
    {
      img = null;
    }
    else
    {
      Uri imgUri = new Uri(fullFilename);
      img = new Image();
      img.Width = width;
      img.Height = height;
      img.Name = defaultImgName;
      CYMEMEX_HMI_ImgMngr.SetBitmapImageTestingMonochrome(monochrome, imgUri, img);
      img.Stretch = Stretch.Uniform;
      img.HorizontalAlignment = HorizontalAlignment.Center;
      img.VerticalAlignment = VerticalAlignment.Center;
    }
    return img;
  }

  /// <summary>
  /// Compares the text after the last dot with svg, ignoring case. A name without a dot is never
  /// SVG. For example, a.b.SVG is SVG, but a bare svg isn't.
  /// </summary>
  public static bool IsSVGFile(string fullName)
  {
    string[] strArray = fullName.Split('.');
    return strArray.Length > 1 && string.Compare(strArray[strArray.Length - 1], "svg", true) == 0;
  }

  /// <summary>
  /// The same last-dot test as IsSVGFile, for gif.
  /// </summary>
  public static bool IsGIFFile(string fullName)
  {
    string[] strArray = fullName.Split('.');
    return strArray.Length > 1 && string.Compare(strArray[strArray.Length - 1], "gif", true) == 0;
  }

  /// <summary>
  /// Splits on colons and drops empty parts. One part, for example arrow, is an Internal SVG named
  /// by that part. Three parts are type:origin:value, so image:file:pic.bmp gives Image, File and
  /// pic.bmp. Any other count gives false, including a value holding a drive path such as C:\x.bmp,
  /// which makes four parts. Unknown type or origin words still give true, with Undefined. The
  /// outputs are reset first so they are set on every exit.
  /// </summary>
  public static bool GetInfoFromRef(
    string Ref,
    out CYMEMEX_HMI_ImgMngr.imgType type,
    out CYMEMEX_HMI_ImgMngr.imgOrigen origen,
    out string valRef)
  {
    origen = CYMEMEX_HMI_ImgMngr.imgOrigen.Undefined;
    type = CYMEMEX_HMI_ImgMngr.imgType.Undefined;
    valRef = null;
    string[] Separator = new string[1]{ ":" };
    try
    {
      // Dropping empty parts means ::arrow counts as one part and image::file:x as three.
      string[] strArray = Ref.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
      switch (strArray.Length)
      {
        case 1:
          type = CYMEMEX_HMI_ImgMngr.imgType.SVG;
          origen = CYMEMEX_HMI_ImgMngr.imgOrigen.Internal;
          valRef = strArray[0];
          return true;
        case 3:
          type = CYMEMEX_HMI_ImgMngr.GetImgType(strArray[0]);
          origen = CYMEMEX_HMI_ImgMngr.GetImgOrigen(strArray[1]);
          valRef = strArray[2];
          break;
        default:
          return false;
      }
    }
    catch (Exception ex)
    {
      // A null Ref throws in Split and ends here with false.
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetInfoFromRef - Exception : " + ex.Message + " writing <" + Ref + "> \n\r" + ex.StackTrace);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Accepts either a bare origin word or a whole reference. Text containing a colon is first
  /// parsed with GetInfoFromRef. The words match ignoring case, resources maps to Resource, and
  /// unknown words give Undefined. The parts GetInfoFromRef passes in never contain a colon, so the
  /// two methods don't call each other in a loop.
  /// </summary>
  public static CYMEMEX_HMI_ImgMngr.imgOrigen GetImgOrigen(string Ref)
  {
    CYMEMEX_HMI_ImgMngr.imgType type;
    CYMEMEX_HMI_ImgMngr.imgOrigen origen;
    string valRef;
    if (Ref.Contains(":") && CYMEMEX_HMI_ImgMngr.GetInfoFromRef(Ref, out type, out origen, out valRef))
      return origen;
    if (string.Compare(Ref, "file", true) == 0)
      return CYMEMEX_HMI_ImgMngr.imgOrigen.File;
    if (string.Compare(Ref, "catalog", true) == 0)
      return CYMEMEX_HMI_ImgMngr.imgOrigen.Catalog;
    if (string.Compare(Ref, "internal", true) == 0)
      return CYMEMEX_HMI_ImgMngr.imgOrigen.Internal;
    if (string.Compare(Ref, "accessories", true) == 0)
      return CYMEMEX_HMI_ImgMngr.imgOrigen.Accessories;
    return string.Compare(Ref, "resources", true) == 0 ? CYMEMEX_HMI_ImgMngr.imgOrigen.Resource : CYMEMEX_HMI_ImgMngr.imgOrigen.Undefined;
  }

  /// <summary>
  /// Only svg and image are recognised, ignoring case. Anything else is logged and gives Undefined,
  /// which GetInfoFromRef still reports as a successful parse.
  /// </summary>
  public static CYMEMEX_HMI_ImgMngr.imgType GetImgType(string Ref)
  {
    if (string.Compare(Ref, "svg", true) == 0)
      return CYMEMEX_HMI_ImgMngr.imgType.SVG;
    if (string.Compare(Ref, "image", true) == 0)
      return CYMEMEX_HMI_ImgMngr.imgType.Image;
    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetImgType: <" + Ref + "> not found", null);
    return CYMEMEX_HMI_ImgMngr.imgType.Undefined;
  }

  /// <summary>
  /// Copies the third part of a three-part reference into RefOut and returns true. Any other shape
  /// logs a warning, leaves RefOut unchanged and returns false.
  /// </summary>
  public static bool GetImgRef(string RefIn, ref string RefOut)
  {
    string[] strArray = RefIn.Split(new string[1]{ ":" }, StringSplitOptions.RemoveEmptyEntries);
    if (strArray.Length == 3)
    {
      RefOut = strArray[2];
      return true;
    }
    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.WARNING, CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetImgRef: incomplete reference <" + RefIn + ">", null);
    return false;
  }

  /// <summary>
  /// A figure of the given catalogue by its ID, as for a Catalog reference.
  /// </summary>
  public static FrameworkElement GetSVGAsFrameworkElement(
    Catalog elemCat,
    string anyFigureID,
    Brush bkColor,
    Brush fgColor,
    bool flgMono)
  {
    return CYMEMEX_HMI_ImgMngr.GetSVGAsFrameworkElement(elemCat, CYMEMEX_HMI_ImgMngr.imgOrigen.Catalog, anyFigureID, bkColor, fgColor, flgMono);
  }

  /// <summary>
  /// Only Catalog and Accessories search elemCat, and an ID that isn't found gives the not-found
  /// picture. File and Internal always give that picture, and every other origin gives null. A
  /// figure that is found is drawn with the given brushes and carries its ID as both Name and
  /// ToolTip.
  /// </summary>
  public static FrameworkElement GetSVGAsFrameworkElement(
    Catalog elemCat,
    CYMEMEX_HMI_ImgMngr.imgOrigen origen,
    string anyFigureID,
    Brush bkColor,
    Brush fgColor,
    bool flgMono)
  {
    switch (origen)
    {
      case CYMEMEX_HMI_ImgMngr.imgOrigen.Catalog:
      case CYMEMEX_HMI_ImgMngr.imgOrigen.Accessories:
        AnyFigure anyFigure = Catalog_Mngr.SearchElementAtCatalog(elemCat, anyFigureID);
        if (anyFigure == null)
        {
          CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetSVGAsFrameworkElement: ID <" + anyFigureID + "> not found at catalog", null);
          return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
        }
        return new AnyGraphFigure(anyFigure, bkColor, fgColor, flgMono)
        {
          ToolTip = anyFigureID,
          Name = anyFigureID
        };
      default:
        return null;
      case CYMEMEX_HMI_ImgMngr.imgOrigen.File:
      case CYMEMEX_HMI_ImgMngr.imgOrigen.Internal:
        return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
    }
  }

  /// <summary>
  /// Loads an existing file as a bitmap Image sized to the bitmap's own width and height, with
  /// uniform stretch. A missing file is logged and replaced by the not-found picture. An exception
  /// while checking the file or building its URI gives that picture without a log entry. Decoding
  /// runs after the try, so its exceptions reach the caller.
  /// </summary>
  public static FrameworkElement GetImageFileAsFrameworkElement(string fileRef, bool flgMono)
  {
    Image img = new Image();
    Uri imgUri;
    try
    {
      if (File.Exists(fileRef))
      {
        imgUri = new Uri(fileRef);
      }
      else
      {
        CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "GetImageFileAsFrameworkElement: <" + fileRef + "> not found", null);
        return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
      }
    }
    catch
    {
      return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
    }
    CYMEMEX_HMI_ImgMngr.SetBitmapImageTestingMonochrome(flgMono, imgUri, img);
    img.Stretch = Stretch.Uniform;
    // Source width and height are device-independent units, so only a 96-dpi bitmap keeps its
    // pixel count as its element size.
    img.Height = img.Source.Height;
    img.Width = img.Source.Width;
    return img;
  }

  /// <summary>
  /// Default overload that uses the three-D border window style.
  /// </summary>
  public static ImageSource AnyGraphFigureElement2BitmapSource(FrameworkElement drFig)
  {
    return CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(drFig, WindowStyle.ThreeDBorderWindow);
  }

  /// <summary>
  /// Rasterises an element. It places the element at the origin of a Canvas inside a minimised,
  /// non-activated window sized to its content, shows the window so the element gets a real layout,
  /// captures it, then closes the window. Null gives null. Because it creates a Window, it has to
  /// run on a WPF UI thread.
  /// </summary>
  public static ImageSource AnyGraphFigureElement2BitmapSource(
    FrameworkElement drFig,
    WindowStyle ws)
  {
    if (drFig == null)
      return null;
    Window window = new Window();
    window.WindowStyle = ws;
    window.SnapsToDevicePixels = true;
    Canvas canvas = new Canvas();
    canvas.SnapsToDevicePixels = true;
    // drFig becomes a child of this canvas, so it can't already belong to another parent.
    canvas.Children.Add(drFig);
    drFig.SnapsToDevicePixels = true;
    Canvas.SetLeft(drFig, 0.0);
    Canvas.SetTop(drFig, 0.0);
    drFig.UpdateLayout();
    canvas.UpdateLayout();
    window.Content = canvas;
    window.SizeToContent = SizeToContent.WidthAndHeight;
    window.ShowActivated = false;
    window.Focusable = false;
    window.WindowState = WindowState.Minimized;
    // Showing the window gives the element a measured and arranged layout before the capture on
    // the next line.
    window.Show();
    BitmapSource bitmapSource = drFig.BitmapSource();
    window.Close();
    return bitmapSource;
  }

  /// <summary>
  /// Adds the converted source to elems only when the conversion produced an ImageSource and elems
  /// isn't null. The fallback path string is dropped.
  /// </summary>
  public static void ToImageSource(object value, List<ImageSource> elems)
  {
    object imageSource = CYMEMEX_HMI_ImgMngr.ToImageSource(value);
    if (!(imageSource is ImageSource) || elems == null)
      return;
    elems.Add(imageSource as ImageSource);
  }

  /// <summary>
  /// Converts a reference to an ImageSource, or returns a pack path string when it can't render
  /// one. svg:... references are drawn and captured. For image:file:... references, SVG files are
  /// drawn and captured or give the not-found source, a missing raster file gives the not-found
  /// source, and an existing one is loaded from the temp folder. Other shapes, and an svg render
  /// that fails, give the path string.
  /// </summary>
  public static object ToImageSource(object value)
  {
    // The value is split on every colon with no empty-part removal, so an image reference must
    // have at least three parts here.
    string[] strArray = value.ToString().Split(':');
    switch (strArray[0].ToLower())
    {
      case "svg":
        ImageSource imageSource = CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(value.ToString()));
        if (imageSource != null)
        {
          RenderOptions.SetBitmapScalingMode(imageSource, BitmapScalingMode.NearestNeighbor);
          return imageSource;
        }
        break;
      case "image":
        // The origin word has to be exactly file here, in lower case, unlike the case-insensitive
        // parse in GetInfoFromRef.
        if (strArray[1] == "file")
        {
          if (CYMEMEX_HMI_ImgMngr.IsSVGFile(strArray[2]))
          {
            ImageSource imgsrc = CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(value.ToString()));
            if (imgsrc != null)
            {
              RenderOptions.SetBitmapScalingMode(imgsrc, BitmapScalingMode.NearestNeighbor);
              return imgsrc;
            }
            return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound().Source;
          }
          if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + strArray[2]))
            return CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound().Source;
          return CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(GlobalVariables.IToolTempImagesFolderPath + strArray[2]));
        }
        break;
    }
    // Returned as a string rather than an ImageSource, so callers test the result's type, as the
    // list overload does.
    return "/IEDFeatures;component/Images/question-small.jpg";
  }

  /// <summary>
  /// Encodes a BitmapSource as a single-frame BMP, creating or overwriting the file. Returns false
  /// after reporting any exception, including a failed cast when imgsrc isn't a BitmapSource.
  /// </summary>
  public static bool ToBMPFile(ImageSource imgsrc, string fullFileName, bool newconsole)
  {
    try
    {
      using (FileStream stream = new FileStream(fullFileName, FileMode.Create))
      {
        BitmapEncoder bitmapEncoder = new BmpBitmapEncoder();
        bitmapEncoder.Frames.Add(BitmapFrame.Create((BitmapSource) imgsrc));
        bitmapEncoder.Save(stream);
        stream.Close();
      }
      return true;
    }
    catch (Exception ex)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("ToBMPFile - Exception : " + ex.Message + " writing <" + fullFileName + "> \n\r" + ex.StackTrace);
      return false;
    }
  }

  /// <summary>
  /// Copies or renders the reference with no name override and with upper-case file names.
  /// </summary>
  public static string ToBMPFile(string value, string Dest, bool newconsole)
  {
    return CYMEMEX_HMI_ImgMngr.ToBMPFile(value, Dest, null, true, newconsole);
  }

  /// <summary>
  /// Copies or renders the reference with no name override.
  /// </summary>
  public static string ToBMPFile(
    string value,
    string destPath,
    bool FileNameUpper,
    bool newconsole)
  {
    return CYMEMEX_HMI_ImgMngr.ToBMPFile(value, destPath, null, FileNameUpper, newconsole);
  }

  /// <summary>
  /// Puts a file for a reference into destPath and returns its name. image:file:... copies the
  /// temp-folder file, optionally renamed and upper-cased; with newconsole, every image element's
  /// href is first rewritten as a plain href. An SVG copy also brings the files it references.
  /// svg:... is rendered and written as BMP, named after the value. ?? marks failure; a failed copy
  /// gives an empty string.
  /// </summary>
  public static string ToBMPFile(
    string value,
    string destPath,
    string destFilename,
    bool FileNameUpper,
    bool newconsole)
  {
    try
    {
      string[] strArray = value.ToString().Split(':');
      string resultName = string.Empty;
      // A trailing backslash is added so destPath plus a name always forms a path inside that
      // folder.
      if (!destPath.EndsWith("\\"))
        destPath += "\\";
      switch (strArray[0].ToLower())
      {
        case "image":
          if (strArray[1] == "file")
          {
            // The source is always the temp images folder, while destName may be renamed and
            // upper-cased independently of it.
            string fileName = GlobalVariables.IToolTempImagesFolderPath + strArray[2];
            string destName = strArray[2];
            if (!string.IsNullOrEmpty(destFilename))
              destName = destFilename;
            if (FileNameUpper)
              destName = destName.ToUpper();
            resultName = destName;
            if (newconsole)
            {
              // The temp-folder file itself is rewritten in place before the copy, so the change
              // stays in the temp folder too.
              XDocument document = XDocument.Load(fileName, LoadOptions.PreserveWhitespace);
              foreach (XElement xelement in from el in document.Root.DescendantsAndSelf().Elements()
                where el.Name.LocalName == "image"
                select el)
              {
                // Each href, with or without a namespace, is removed and added back as a plain
                // href with the same value, which moves it to the end of the attribute list. An
                // element with two href attributes makes SingleOrDefault throw, and the outer
                // catch turns that into ??.
                XAttribute hrefAttribute = xelement.Attributes().SingleOrDefault<XAttribute>(at => at.Name.LocalName == "href");
                if (hrefAttribute != null)
                {
                  xelement.Attributes().SingleOrDefault<XAttribute>(at => at.Name.LocalName == "href").Remove();
                  XAttribute content = new XAttribute((XName) "href", hrefAttribute.Value);
                  xelement.Add(content);
                }
              }
              XmlWriterSettings settings = fileXML.DefaultSettings();
              using (XmlWriter writer = XmlWriter.Create(fileName, settings))
              {
                document.Save(writer);
              }
            }
            if (string.Compare(fileName, destPath, true) != 0)
            {
              // A failed copy gives an empty name. After a successful copy of an SVG, the files
              // the SVG references are copied to destPath as well.
              if (!CYMEMEXFileMngr.Try2FileCopy(fileName, destPath + destName, true, false))
                resultName = string.Empty;
              else if (strArray[2].ToLower().EndsWith(".svg"))
                SVG_Mngr.CopyFilesReferencedInSVGToDestiny(fileName, destPath);
            }
            return resultName;
          }
          // An image reference whose origin isn't exactly file gets the failure marker.
          return "??";
        case "svg":
          ImageSource imageSource = CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(value.ToString()));
          if (imageSource != null)
          {
            RenderOptions.SetBitmapScalingMode(imageSource, BitmapScalingMode.NearestNeighbor);
            BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
            BitmapSource bitmapSource = (BitmapSource) imageSource;
            bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource, bitmapSource));
            byte[] bmpBytes;
            int Length;
            using (MemoryStream memoryStream = new MemoryStream())
            {
              bmpBitmapEncoder.Save(memoryStream);
              memoryStream.Position = 0L;
              bmpBytes = memoryStream.ToArray();
              Length = (int) memoryStream.Length;
            }
            // For example, svg:catalog:Breaker gives Breaker followed by the BMP extension
            // constant, upper-cased afterwards when FileNameUpper is set.
            string bmpName = strArray[2] + Constants.lowerBMPFileDotExtension;
            if (!string.IsNullOrEmpty(destFilename))
              bmpName = destFilename;
            if (FileNameUpper)
              bmpName = bmpName.ToUpper();
            try
            {
              // An existing file of that name is kept as it is, and its name is still returned as
              // if it had been written.
              if (!File.Exists(destPath + bmpName))
              {
                using (FileStream fileStream = new FileStream(destPath + bmpName, FileMode.Create))
                {
                  fileStream.Write(bmpBytes, 0, Length);
                  fileStream.Close();
                }
              }
            }
            catch (Exception ex)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - ToBMPFile - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
              return "??";
            }
            return bmpName;
          }
          return "??";
      }
    }
    catch
    {
    }
    // Reached after a swallowed exception, such as too few colon parts, or after an unknown type
    // word.
    return "??";
  }

  /// <summary>
  /// A three-part reference to a .gif is copied from the temp folder into Dest and returns its name
  /// lower-cased. Anything else is rendered and written as GIF. A name ending in the BMP, JPG, SVG
  /// or PNG extension constant has it replaced by the GIF one; otherwise the GIF one is appended.
  /// The file is written upper-cased when FileNameUpper is set, but the returned name stays lower
  /// case. ?? marks failure.
  /// </summary>
  public static string ToGIFFile(string value, string Dest, bool FileNameUpper = true)
  {
    string[] strArray = value.ToString().Split(':');
    if (strArray.Length == 3 && CYMEMEX_HMI_ImgMngr.IsGIFFile(strArray[2]))
    {
      string fileName = GlobalVariables.IToolTempImagesFolderPath + strArray[2];
      if (File.Exists(fileName))
      {
        CYMEMEXFileMngr.Try2FileCopy(fileName, Dest + "\\" + strArray[2], true, false);
        return strArray[2].ToLower();
      }
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("ToGIFFile - file <" + fileName + "> not found\r\n");
      return "??";
    }
    // References that aren't plain GIF files, including three-part GIFs with another shape, are
    // rendered through the common element path.
    ImageSource imageSource = CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(value.ToString()));
    int Length = 0;
    if (imageSource != null)
    {
      RenderOptions.SetBitmapScalingMode(imageSource, BitmapScalingMode.NearestNeighbor);
      GifBitmapEncoder gifBitmapEncoder = new GifBitmapEncoder();
      BitmapSource bitmapSource = (BitmapSource) imageSource;
      gifBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource, bitmapSource));
      byte[] bytes;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        gifBitmapEncoder.Save(memoryStream);
        memoryStream.Position = 0L;
        bytes = memoryStream.ToArray();
        Length = (int) memoryStream.Length;
      }
      string lowerBmpRef = strArray[2];
      // The chain of replacements lower-cases at each step, so, for example, Pump followed by the
      // PNG extension constant ends as pump with the GIF extension.
      lowerBmpRef = lowerBmpRef.ToLower().Replace(Constants.lowerBMPFileDotExtension, Constants.lowerGIFFileDotExtension);
      lowerBmpRef = lowerBmpRef.ToLower().Replace(Constants.lowerJPGFileDotExtension, Constants.lowerGIFFileDotExtension);
      lowerBmpRef = lowerBmpRef.ToLower().Replace(Constants.lowerSVGFileDotExtension, Constants.lowerGIFFileDotExtension);
      lowerBmpRef = lowerBmpRef.ToLower().Replace(Constants.lowerPNGFileDotExtension, Constants.lowerGIFFileDotExtension);
      if (!lowerBmpRef.ToLower().EndsWith(Constants.lowerGIFFileDotExtension))
        lowerBmpRef += Constants.lowerGIFFileDotExtension;
      string upper = lowerBmpRef;
      if (FileNameUpper)
        upper = upper.ToUpper();
      try
      {
        using (FileStream fileStream = new FileStream(Dest + "\\" + upper, FileMode.Create))
        {
          fileStream.Write(bytes, 0, Length);
          fileStream.Close();
        }
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - ToGIFFile - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
        return "??";
      }
      return lowerBmpRef;
    }
    return "??";
  }

  /// <summary>
  /// Default overload whose copy-only flag comes from Constants.addImages2CPTFileWithNoConversion.
  /// </summary>
  public static string ToPNGMonocromeFile(string value, string Dest)
  {
    return CYMEMEX_HMI_ImgMngr.ToPNGMonocromeFile(value, Dest, Constants.addImages2CPTFileWithNoConversion);
  }

  /// <summary>
  /// With flgOnlyCopyFile, a File-origin image is copied into Dest unchanged, other origins copy
  /// nothing, and the value part is returned as given. Otherwise the reference is rendered, reduced
  /// to 1 bpp with a black-and-white palette, encoded as PNG and written by ImageFileCopy using the
  /// value's base name and extension. Returns null only for an unparsable reference; a failed
  /// render still returns the lower-cased value.
  /// </summary>
  public static string ToPNGMonocromeFile(string value, string Dest, bool flgOnlyCopyFile)
  {
    value.ToString().Split(':');
    string lowerName = "";
    string Extension = "";
    CYMEMEX_HMI_ImgMngr.imgOrigen origen;
    CYMEMEX_HMI_ImgMngr.imgType type;
    string valRef;
    if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(value.ToString(), out type, out origen, out valRef))
      return null;
    // The name is split after lower-casing, so lowerName and Extension are both lower case when
    // they reach ImageFileCopy.
    CYMEMEX_Path.SplitExtensionFromFilename(valRef.ToLower(), ref lowerName, ref Extension);
    if (flgOnlyCopyFile)
    {
      if (origen == CYMEMEX_HMI_ImgMngr.imgOrigen.File)
        CYMEMEXFileMngr.Try2FileCopy(GlobalVariables.IToolTempImagesFolderPath + valRef, Dest + "\\" + valRef);
      return valRef;
    }
    ImageSource imgsrc = CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(value.ToString()));
    if (imgsrc != null)
    {
      RenderOptions.SetBitmapScalingMode(imgsrc, BitmapScalingMode.NearestNeighbor);
      PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
      BitmapSource bitmapSource = (BitmapSource) imgsrc;
      // The PNG is encoded from the 1-bpp conversion of the rendered source.
      bitmapSource = CYMEMEX_HMI_ImgMngr.Convierte1bpp(bitmapSource);
      pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource, bitmapSource));
      byte[] buffer;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        pngBitmapEncoder.Save(memoryStream);
        memoryStream.Position = 0L;
        buffer = memoryStream.ToArray();
      }
      // The extension passed in is the value's own, dotted, which ImageFileCopy upper-cases and
      // appends to the base name.
      CYMEMEX_HMI_ImgMngr.ImageFileCopy(buffer, Dest, lowerName, "." + Extension);
    }
    return valRef.ToLower();
  }

  /// <summary>
  /// A raster source is decoded by its content, then re-encoded in the format of its extension. SVG
  /// is rendered and encoded as PNG only when includeSVG is set and is copied otherwise.
  /// </summary>
  public static string ImagefileToPngfile(string srcFullFilename, string destPath, bool includeSVG)
  {
    try
    {
      string lowerName = "";
      string Extension = "";
      string destFile;
      // Name and extension come from the lower-cased path, so the extension cases below match
      // regardless of the source's letter case.
      CYMEMEX_Path.SplitExtensionFromFilename(srcFullFilename.ToLower(), ref lowerName, ref Extension);
      if (string.IsNullOrEmpty(lowerName) || string.IsNullOrEmpty(Extension))
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper("PNGfileToImgfile - filename and extension cannot be empty <" + srcFullFilename + ">");
        return null;
      }
      using (FileStream input = new FileStream(srcFullFilename, FileMode.Open, FileAccess.Read))
      {
        // Raster files are decoded before the switch, keeping their pixel format, with OnLoad
        // caching so the frame stays usable once the stream closes. SVG skips decoding because it
        // is drawn from the parsed figure instead.
        BitmapSource bitmapSource = Extension == "svg" ? null : BitmapDecoder.Create(input, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
        FileStream fileStream1 = null;
        destFile = destPath + "\\" + lowerName + "." + Extension;
        switch (Extension)
        {
          case "svg":
            if (includeSVG)
            {
              // Only this case changes the output extension; for example, icon.svg with includeSVG
              // becomes icon.png in destPath.
              destFile = destPath + "\\" + lowerName + ".png";
              PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
              pngBitmapEncoder.Frames.Add(BitmapFrame.Create((BitmapSource) CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(new AnyGraphFigure(SVG_Mngr.LoadSVGFile2AnyFig(CYMEMEX_Path.ExtractFilenameFromFullPath(srcFullFilename), CYMEMEX_Path.ExtractPathFromFullPath(srcFullFilename) + "\\")))));
              using (FileStream fileStream2 = new FileStream(destFile, FileMode.Create))
                pngBitmapEncoder.Save(fileStream2);
              break;
            }
            // Without includeSVG, the SVG is copied unchanged into destPath under its own name.
            CYMEMEXFileMngr.Try2FileCopy(srcFullFilename, destFile, true, false);
            break;
          case "png":
            PngBitmapEncoder pngBitmapEncoder1 = new PngBitmapEncoder();
            pngBitmapEncoder1.Frames.Add(BitmapFrame.Create(bitmapSource));
            using (FileStream fileStream3 = new FileStream(destFile, FileMode.Create))
              pngBitmapEncoder1.Save(fileStream3);
            break;
          case "gif":
            GifBitmapEncoder gifBitmapEncoder = new GifBitmapEncoder();
            gifBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            using (FileStream fileStream4 = new FileStream(destFile, FileMode.Create))
              gifBitmapEncoder.Save(fileStream4);
            break;
          case "bmp":
            BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
            bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            using (FileStream fileStream5 = new FileStream(destFile, FileMode.Create))
              bmpBitmapEncoder.Save(fileStream5);
            break;
          case "jpg":
            JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
            jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            using (FileStream fileStream6 = new FileStream(destFile, FileMode.Create))
              jpegBitmapEncoder.Save(fileStream6);
            break;
          // Any other extension, for example jpeg or tif, is reported and gives null. Decoding has
          // already run, so a file that can't be decoded ends in the catch instead.
          default:
            CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - PNGfileToImgFile - Unsoported Format <" + Extension + ">");
            if (fileStream1 != null)
              fileStream1.Close();
            if (input != null)
              input.Close();
            return null;
        }
        if (fileStream1 != null)
          fileStream1.Close();
        if (input != null)
          input.Close();
      }
      // The returned path is the file written or copied into destPath.
      return destFile;
    }
    catch (Exception ex)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - PNGfileToImgFile - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
      return null;
    }
  }

  public static void SacaTrazas() => Cymemex.Common.TracerScreen.TracerScreen.SacaTrazas();

  /// <summary>
  /// Converts to Indexed1 with the fixed black-and-white palette and an alpha threshold of 0.0.
  /// </summary>
  private static FormatConvertedBitmap Convierte1bpp(BitmapSource Bs)
  {
    return new FormatConvertedBitmap(Bs, PixelFormats.Indexed1, BitmapPalettes.BlackAndWhite, 0.0);
  }

  /// <summary>
  /// Reads the whole file named by the third colon part from the temp images folder into a byte
  /// array. Returns null after reporting any exception, including a reference with too few parts.
  /// </summary>
  private static byte[] ObtBMPBufferDesdeReferencia(string RefImage_o_SVG)
  {
    try
    {
      string[] strArray = RefImage_o_SVG.Split(':');
      byte[] fileBytes;
      using (FileStream fileStream = new FileStream(GlobalVariables.IToolTempImagesFolderPath + strArray[2], FileMode.Open, FileAccess.Read))
      {
        fileBytes = new byte[fileStream.Length];
        fileStream.Read(fileBytes, 0, fileBytes.Length);
        fileStream.Close();
      }
      return fileBytes;
    }
    catch (Exception ex)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - ObtBMPBufferDesdeReferencia- Excepcion : " + ex.Message);
      return null;
    }
  }

  /// <summary>
  /// Writes bitmapBytes into Dest, creating or overwriting the file, under a name that ends in Ext.
  /// The name is lower-cased, any BMP, JPG, SVG or PNG extension constant in it is replaced by the
  /// upper-cased Ext, and Ext is appended if the name doesn't already end with it. For example,
  /// NomFile pic with Ext .png gives pic.PNG. Returns false after reporting a write error.
  /// </summary>
  private static bool ImageFileCopy(
    byte[] bitmapBytes,
    string Dest,
    string NomFile,
    string Ext)
  {
    NomFile = NomFile.ToUpper();
    Ext = Ext.ToUpper();
    NomFile = NomFile.ToLower().Replace(Constants.lowerBMPFileDotExtension, Ext);
    NomFile = NomFile.ToLower().Replace(Constants.lowerJPGFileDotExtension, Ext);
    NomFile = NomFile.ToLower().Replace(Constants.lowerSVGFileDotExtension, Ext);
    NomFile = NomFile.ToLower().Replace(Constants.lowerPNGFileDotExtension, Ext);
    if (!NomFile.EndsWith(Ext))
      NomFile += Ext;
    string finalName = NomFile;
    try
    {
      FileStream fileStream = new FileStream(Dest + "\\" + finalName, FileMode.Create);
      fileStream.Write(bitmapBytes, 0, bitmapBytes.Length);
      fileStream.Close();
    }
    catch (Exception ex)
    {
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - ImageFileCopy - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Returns the size of an image file. SVG files give the parsed figure size. Other files give the
  /// bitmap's width and height rounded to whole units; these are device-independent units, so a
  /// bitmap that isn't 96 dpi gives a size different from its pixel count. Missing files, failed
  /// loads and exceptions are reported and give 0x0.
  /// </summary>
  public static System.Windows.Size GetImageSizeFromImageFile(string fileRef)
  {
    System.Windows.Size size = new System.Windows.Size(0.0, 0.0);
    try
    {
      if (!File.Exists(fileRef))
      {
        CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "GetImageSize: <" + fileRef + "> not found", null);
        return size;
      }
      if (CYMEMEX_HMI_ImgMngr.IsSVGFile(fileRef))
      {
        AnyFigure svgFile2AnyFig = SVG_Mngr.LoadSVGFile2AnyFig(fileRef);
        if (svgFile2AnyFig == null)
        {
          CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetFrameworkElementSizeFromRef - error loading svg file <" + fileRef + ">");
          return size;
        }
        size.Width = svgFile2AnyFig.Siz.Width;
        size.Height = svgFile2AnyFig.Siz.Height;
      }
      else
      {
        BitmapImage bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.UriSource = new Uri(fileRef);
        // OnLoad reads the file completely during EndInit, so the size is available at once and
        // the file isn't held open afterwards.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        size.Width = Math.Round(bitmapImage.Width);
        size.Height = Math.Round(bitmapImage.Height);
      }
    }
    catch
    {
      CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "GetImageSize: catch trying to get size from file <" + fileRef + ">", null);
    }
    return size;
  }

  /// <summary>
  /// Pack URI of the placeholder picture built into this library's resources.
  /// </summary>
  public static Uri GetUriForImageNotFound()
  {
    return new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/ImageNotFound.png");
  }

  /// <summary>
  /// Pack URI of the warning picture built into this library's resources.
  /// </summary>
  public static Uri GetUriForWarning()
  {
    return new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/attention.png");
  }

  /// <summary>
  /// A new Image is built on every call, so each result can be placed in its own parent.
  /// </summary>
  public static Image GetImageForImageNotFound()
  {
    return new Image()
    {
      Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(CYMEMEX_HMI_ImgMngr.GetUriForImageNotFound()),
      Stretch = Stretch.Uniform,
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center
    };
  }

  /// <summary>
  /// The placeholder shown for a reference that can't be read or drawn: the image-not-found
  /// picture.
  /// </summary>
  public static Image GetImageForErroneousRef() => CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();

  /// <summary>
  /// Same layout as the not-found image, using the warning picture.
  /// </summary>
  public static Image GetImageForWarning()
  {
    return new Image()
    {
      Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(CYMEMEX_HMI_ImgMngr.GetUriForWarning()),
      Stretch = Stretch.Uniform,
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center
    };
  }

  /// <summary>
  /// Makes sure the SVG-not-found bitmap is in the temp folder, copying it from the application
  /// image folder if it is absent, and opens it as a GDI+ bitmap. Any failure gives null. The
  /// bitmap keeps its file open until it is disposed.
  /// </summary>
  public static System.Drawing.Bitmap GetBMPForSVGImageNotFound()
  {
    try
    {
      if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "SVGNotFound.bmp"))
        CYMEMEX_Path.CopyImageFile2TempDir(Constants.ImageAppDir + "SVGNotFound.bmp");
      return new System.Drawing.Bitmap(GlobalVariables.IToolTempImagesFolderPath + "SVGNotFound.bmp");
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Copies each of a fixed set of GIF templates into the temp images folder when it isn't already
  /// there. Existing copies are never replaced, so files already in the temp folder survive
  /// repeated calls.
  /// </summary>
  public static void CopyDefaultSIPCOImages2TempDir()
  {
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "ird.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "ird.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "cpd_cymemex.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "cpd_cymemex.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "modem.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "modem.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "tel.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "tel.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "BGPS.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "BGPS.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "brem.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "brem.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "REMOTE.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "REMOTE.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "pcd_tor.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "pcd_tor.gif");
    if (!File.Exists(GlobalVariables.IToolTempImagesFolderPath + "printer.gif"))
      CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "printer.gif");
    if (File.Exists(GlobalVariables.IToolTempImagesFolderPath + "empty.gif"))
      return;
    CYMEMEX_Path.CopyImageFile2TempDir(Constants.SIPCOImagesTemplatesDir + "empty.gif");
  }

  private static void SetBlackAndWhite(string urilocation)
  {
    BitmapImage bmp = new BitmapImage();
    bmp.BeginInit();
    bmp.UriSource = new Uri(urilocation);
    bmp.CacheOption = BitmapCacheOption.OnLoad;
    bmp.EndInit();
    BitmapSource bitmapSource = bmp;
    CYMEMEX_HMI_ImgMngr.SetBlackAndWhite(ref bitmapSource);
  }

  /// <summary>
  /// Forces every pixel to pure white or black. Only values above the threshold, or equal to
  /// uint.MaxValue, stay white. Everything else, including exactly the threshold, becomes black.
  /// The source is first converted to 32-bit BGRA, so each pixel is read as 32 bits.
  /// </summary>
  private static void SetBlackAndWhite(ref BitmapSource bmp)
  {
    // Buffer length and stride both come from the pixel dimensions.
    bmp = new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0.0);
    uint[] pixels = new uint[bmp.PixelWidth * bmp.PixelHeight];
    // For Bgra32 a row takes width times 4 bytes; for example, 10 pixels wide gives (320+7)/8 =
    // 40.
    int stride = (bmp.PixelWidth * bmp.Format.BitsPerPixel + 7) / 8;
    bmp.CopyPixels(pixels, stride, 0);
    uint whiteThreshold = 4293848814;
    uint opaqueBlack = 4278190080;
    List<uint> source = new List<uint>();
    for (int index = 0; index < pixels.Length; ++index)
    {
      if (!source.Contains(pixels[index]))
        source.Add(pixels[index]);
      if (pixels[index] > whiteThreshold)
        pixels[index] = uint.MaxValue;
      else if (pixels[index] == whiteThreshold)
        pixels[index] = opaqueBlack;
      else if (pixels[index] != uint.MaxValue)
        pixels[index] = opaqueBlack;
    }
    // The new bitmap keeps the converted bitmap's size, dpi and Bgra32 format with the rewritten
    // pixels. It replaces bmp through ref, so the caller sees the result.
    bmp = BitmapSource.Create((int) (bmp.PixelWidth + 0.5), (int) (bmp.PixelHeight + 0.5), bmp.DpiX, bmp.DpiY, bmp.Format, bmp.Palette, pixels, stride);
  }

  /// <summary>
  /// Rewrites a BMP file as 1 bpp black and white. A frame that isn't 1 bpp is forced to pure black
  /// and white and then reduced to Indexed1; a 1-bpp frame is re-encoded as it is. The output goes
  /// over the input when overwrite is set, to fileRefOut when it is given, or else to the first
  /// free name made from the input name, an underscore, a counter and the BMP extension. Only BMP
  /// input is decoded.
  /// </summary>
  public static bool ConvertFile2BW(string fileRefIn, bool overwrite, ref string fileRefOut)
  {
    if (!File.Exists(fileRefIn))
    {
      CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "File <" + fileRefIn + "> not found!!!", null);
      return false;
    }
    BmpBitmapDecoder bitmapDecoder;
    using (FileStream input = new FileStream(fileRefIn, FileMode.Open, FileAccess.Read))
    {
      bitmapDecoder = new BmpBitmapDecoder(input, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
      input.Close();
    }
    if (bitmapDecoder == null)
      return false;
    BitmapSource bmp = bitmapDecoder.Frames[0];
    BitmapSource bitmapSource;
    if (bmp.Format.BitsPerPixel != 1)
    {
      // Forcing pure black and white first leaves the Indexed1 conversion only two colours to map,
      // both present in its palette.
      CYMEMEX_HMI_ImgMngr.SetBlackAndWhite(ref bmp);
      bitmapSource = CYMEMEX_HMI_ImgMngr.Convierte1bpp(bmp);
      RenderOptions.SetBitmapScalingMode(bitmapSource, BitmapScalingMode.HighQuality);
    }
    else
      bitmapSource = bmp;
    BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
    bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
    byte[] buffer;
    int length;
    using (MemoryStream memoryStream = new MemoryStream())
    {
      bmpBitmapEncoder.Save(memoryStream);
      memoryStream.Position = 0L;
      buffer = memoryStream.ToArray();
      length = (int) memoryStream.Length;
    }
    if (overwrite)
    {
      // overwrite takes precedence over any name already in fileRefOut.
      fileRefOut = fileRefIn;
    }
    else if (string.IsNullOrEmpty(fileRefOut))
    {
      // The counter starts at 1 and rises until no file with that name exists in the input's
      // folder; the first free name is used.
      int suffix = 0;
      string filename = CYMEMEX_Path.ExtractFilenameFromFullPath(fileRefIn);
      string folder = CYMEMEX_Path.ExtractPathFromFullPath(fileRefIn);
      while (true)
      {
        string[] strArray = new string[6]
        {
          folder,
          "\\",
          filename,
          "_",
          null,
          null
        };
        ++suffix;
        strArray[4] = suffix.ToString();
        strArray[5] = Constants.lowerBMPFileDotExtension;
        fileRefOut = string.Concat(strArray);
        if (File.Exists(fileRefOut))
          continue;
        break;
      }
    }
    // FileMode.Create overwrites an existing file at fileRefOut, including the input when
    // overwrite is set. The input stream is already closed by this point, so writing over that
    // file is possible.
    using (FileStream fileStream = new FileStream(fileRefOut, FileMode.Create))
    {
      fileStream.Write(buffer, 0, length);
      fileStream.Close();
    }
    return true;
  }

  /// <summary>
  /// Loads the image at imgUri into img. It converts the image to the black-and-white Indexed1
  /// palette only when monochrome is requested and the image isn't already Indexed1. With askUser,
  /// the user is asked first, and answering No leaves img unchanged and returns false. Otherwise it
  /// returns true.
  /// </summary>
  public static bool SetBitmapImageTestingMonochrome(
    bool monochrome,
    Uri imgUri,
    Image img,
    bool askUser = false)
  {
    ImageSource imageSource = CYMEMEX_HMI_ImgMngr.BitmapFromUri(imgUri);
    FormatConvertedBitmap convertedBitmap = new FormatConvertedBitmap();
    // BitmapFromUri returns a BitmapImage, so these casts don't produce null.
    if (CYMEMEX_HMI_ImgMngr.IsImgColorConversionNeeded(monochrome, imageSource as BitmapImage))
    {
      if (askUser && Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorMsgBMPColorNotSupported") + Constants.NewLineString + UITextLookupConverter.Traduccion("QueryConvert2Monochrome"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        return false;
      CYMEMEX_HMI_ImgMngr.ImgColorConversion(imageSource as BitmapImage, ref convertedBitmap);
      img.Source = convertedBitmap;
    }
    else
      img.Source = imageSource;
    return true;
  }

  /// <summary>
  /// Loads the image completely at EndInit and freezes it, so it can be shared across threads and
  /// the file isn't held open.
  /// </summary>
  public static ImageSource BitmapFromUri(Uri source)
  {
    BitmapImage bitmapImage = new BitmapImage();
    bitmapImage.BeginInit();
    bitmapImage.UriSource = source;
    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
    bitmapImage.EndInit();
    bitmapImage.Freeze();
    return bitmapImage;
  }

  /// <summary>
  /// Conversion is needed only for monochrome output of an image whose format isn't Indexed1.
  /// </summary>
  public static bool IsImgColorConversionNeeded(bool monochrome, BitmapImage testBitmap)
  {
    if (!monochrome)
      return false;
    return testBitmap.Format != PixelFormats.Indexed1;
  }

  /// <summary>
  /// Sets up a conversion of testBitmap to Indexed1 over the palette from GetBNPalette.
  /// convertedBitmap has to be a new instance that hasn't been initialised yet, since its
  /// initialisation runs here.
  /// </summary>
  public static bool ImgColorConversion(
    BitmapImage testBitmap,
    ref FormatConvertedBitmap convertedBitmap)
  {
    convertedBitmap.BeginInit();
    convertedBitmap.DestinationPalette = new BitmapPalette(CYMEMEX_HMI_ImgMngr.GetBNPalette());
    convertedBitmap.DestinationFormat = PixelFormats.Indexed1;
    convertedBitmap.Source = testBitmap;
    convertedBitmap.EndInit();
    return true;
  }

  /// <summary>
  /// Black comes first, so in converted images palette index 0 is black and index 1 is white.
  /// </summary>
  public static IList<System.Windows.Media.Color> GetBNPalette()
  {
    IList<System.Windows.Media.Color> bnPalette = new List<System.Windows.Media.Color>();
    bnPalette.Add(System.Windows.Media.Colors.Black);
    bnPalette.Add(System.Windows.Media.Colors.White);
    return bnPalette;
  }

  /// <summary>
  /// Reads one pixel bit from a packed bitmap buffer. n is the row size in bytes, cntLine the row
  /// and cntBit the column, with the leftmost pixel in the most significant bit. For example, n=4,
  /// cntLine=2, cntBit=10 reads byte 4*2+10/8 = 9 and bit 10%8 = 2, shifting right by 5.
  /// </summary>
  private static byte ObtenBit(int n, int cntLine, int cntBit, byte[] pu8Bit)
  {
    int index = n * cntLine + cntBit / 8;
    byte pixelByte = pu8Bit[index];
    byte bitInByte = (byte) (cntBit % 8);
    return ((pixelByte >> 7 - bitInByte) & 1) == 0 ? (byte) 0 : (byte) 1;
  }

  /// <summary>
  /// Turns a reference into the path of a BMP file for PasarBmpALst. An image reference to a raster
  /// file maps straight to the temp-folder file. An image reference to an SVG file, and any SVG
  /// reference, is rendered through the app dispatcher and saved as a BMP in the temp folder, named
  /// after the value plus the BMP extension constant. Empty or unparsable references, other types
  /// and failed renders are reported or give false.
  /// </summary>
  public static bool preprocessPasarBmpALst(string refFile, out string filename, bool newconsole)
  {
    filename = "";
    if (string.IsNullOrEmpty(refFile))
    {
      CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("AttributeLacksOfImageReference"));
      return false;
    }
    CYMEMEX_HMI_ImgMngr.imgOrigen origen;
    CYMEMEX_HMI_ImgMngr.imgType type;
    string valRef;
    if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(refFile, out type, out origen, out valRef))
    {
      CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("WrongFormatAtImageReference") + " <" + refFile + ">");
      return false;
    }
    switch (type)
    {
      case CYMEMEX_HMI_ImgMngr.imgType.Image:
        if (CYMEMEX_HMI_ImgMngr.IsSVGFile(valRef))
        {
          // The BMP is named after the full SVG file name, so pic.svg becomes pic.svg followed by
          // the BMP extension constant.
          filename = GlobalVariables.IToolTempImagesFolderPath + valRef + Constants.lowerBMPFileDotExtension;
          List<ImageSource> elems = new List<ImageSource>();
          GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() => CYMEMEX_HMI_ImgMngr.ToImageSource(refFile, elems));
          // A count other than one means the reference produced no ImageSource, so no BMP is
          // written and false is returned.
          if (elems.Count != 1)
            return false;
          ImageSource src = elems[0];
          string fileName = filename;
          GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() => CYMEMEX_HMI_ImgMngr.ToBMPFile(src, fileName, newconsole));
          break;
        }
        filename = GlobalVariables.IToolTempImagesFolderPath + valRef;
        break;
      case CYMEMEX_HMI_ImgMngr.imgType.SVG:
        string name = valRef + Constants.lowerBMPFileDotExtension;
        // With the name given and FileNameUpper false, the file is written exactly as named. As
        // ToBMPFile does, an existing file of that name is reused instead of being rendered again.
        GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() => CYMEMEX_HMI_ImgMngr.ToBMPFile(refFile, GlobalVariables.IToolTempImagesFolderPath, name, false, newconsole));
        filename = GlobalVariables.IToolTempImagesFolderPath + name;
        break;
      default:
        CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("WrongFormatAtImageReference") + " <" + refFile + "> Not Image, not svg");
        return false;
    }
    return true;
  }

  /// <summary>
  /// Allocates bBase as a square whose side is the larger rounded display dimension, but only when
  /// it is missing or empty and that side is positive; otherwise it clears bBase to zero. An
  /// existing bBase is never resized. For example, a 64x128 display gives a 128x128 array.
  /// Convert.ToInt32 rounds halves to even, so 63.5 gives 64.
  /// </summary>
  public static void InitBase(double displayHeight, double displayWidth)
  {
    int width = Convert.ToInt32(displayWidth);
    int height = Convert.ToInt32(displayHeight);
    int side = Math.Max(width, height);
    if (CYMEMEX_HMI_ImgMngr.bBase == null || CYMEMEX_HMI_ImgMngr.bBase.Length == 0)
    {
      if (side > 0)
      {
        CYMEMEX_HMI_ImgMngr.bBase = new byte[side, side];
        return;
      }
    }
    // Clearing sets every byte to zero, leaving the same size as before.
    if (CYMEMEX_HMI_ImgMngr.bBase != null)
      Array.Clear(CYMEMEX_HMI_ImgMngr.bBase, 0, CYMEMEX_HMI_ImgMngr.bBase.Length);
  }

  /// <summary>
  /// Packs an image into the 1-bit byte list a display expects and reports where it goes. The
  /// reference becomes a BMP, reduced to 1 bpp if needed, and is drawn inverted onto a square
  /// canvas at (Coordx, Coordy). It is then packed MSB-first: row by row on a horizontal display,
  /// or column by column from right to left in 8-row bands on a vertical one. The outs give the
  /// block's position and extent. On failure the outs stay -1 and null is returned.
  /// </summary>
  public static byte[] PasarBmpALst(
    string refFile,
    bool Es_Display_vertical,
    int Coordx,
    int Coordy,
    out int CoordLx,
    out int CoordLy,
    out int IncrLx,
    out int IncrLy,
    bool No_hay_base,
    double displayHeight,
    double displayWidth,
    bool newconsole)
  {
    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("refFile={0}", refFile);
    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\tinput= Coordx={0}, Coordy={1}", Coordx, Coordy);
    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\tEs_Display_vertical={0}, No_hay_base={1}", Es_Display_vertical, No_hay_base);
    // -1 marks outputs that were never computed, as when the method returns null.
    CoordLx = -1;
    CoordLy = -1;
    IncrLx = -1;
    IncrLy = -1;
    int DestX = Convert.ToInt32(displayWidth);
    int DestY = Convert.ToInt32(displayHeight);
    int canvasSize = Math.Max(DestX, DestY);
    // A new canvas is made for each call, sized like bBase and indexed [row, column].
    byte[,] canvas = new byte[canvasSize, canvasSize];
    // bBase is allocated here when InitBase hasn't run, but an existing bBase isn't resized to
    // this display.
    if (CYMEMEX_HMI_ImgMngr.bBase == null || CYMEMEX_HMI_ImgMngr.bBase.Length == 0)
      CYMEMEX_HMI_ImgMngr.bBase = new byte[canvasSize, canvasSize];
    int pixelDataLength = 0;
    byte[] pu8Datos;
    try
    {
      string filename;
      if (!CYMEMEX_HMI_ImgMngr.preprocessPasarBmpALst(refFile, out filename, newconsole))
      {
        pu8Datos = null;
      }
      else
      {
        BmpBitmapDecoder bitmapDecoder;
        using (FileStream input = new FileStream(filename, FileMode.Open, FileAccess.Read))
          bitmapDecoder = new BmpBitmapDecoder(input, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        if (bitmapDecoder == null)
        {
          pu8Datos = null;
        }
        else
        {
          BitmapSource frame1 = bitmapDecoder.Frames[0];
          BmpBitmapEncoder bmpBitmapEncoder1 = new BmpBitmapEncoder();
          bmpBitmapEncoder1.Frames.Add(BitmapFrame.Create(frame1));
          using (MemoryStream memoryStream = new MemoryStream())
            bmpBitmapEncoder1.Save(memoryStream);
          int expectedBytes = 0;
          BitmapSource Bs;
          // Only frames that are already 1 bpp get an expected byte count: the width times the
          // height rounded up to whole 8-row bytes. For example, a 20x13 image gives 20*2 = 40.
          if (frame1.Format.BitsPerPixel != 1)
          {
            Bs = CYMEMEX_HMI_ImgMngr.Convierte1bpp(frame1);
            RenderOptions.SetBitmapScalingMode(Bs, BitmapScalingMode.NearestNeighbor);
          }
          else
          {
            Bs = frame1;
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\tBs.PixelWidth={0}", Bs.PixelWidth);
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\tBs.PixelHeight={0}", Bs.PixelHeight);
            int byteRows = Bs.PixelHeight / 8;
            if (Bs.PixelHeight % 8 != 0)
              ++byteRows;
            expectedBytes = Bs.PixelWidth * byteRows;
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\ttot_bytes_inicial_calculado={0}", expectedBytes);
          }
          BmpBitmapEncoder bmpBitmapEncoder2 = new BmpBitmapEncoder();
          bmpBitmapEncoder2.Frames.Add(BitmapFrame.Create(Bs));
          byte[] buffer;
          using (MemoryStream memoryStream = new MemoryStream())
          {
            bmpBitmapEncoder2.Save(memoryStream);
            // GetBuffer returns the stream's underlying array, which may be longer than the data
            // written, and the array stays readable after the stream is disposed.
            buffer = memoryStream.GetBuffer();
          }
          if (buffer.Length == 0)
          {
            pu8Datos = null;
          }
          else
          {
            // Offset 10 of the BMP file header holds the 32-bit offset of the pixel array, so
            // pixelData starts at the first stored pixel row.
            int pixelOffset = BitConverter.ToInt32(buffer, 10);
            int CoordX = Coordx;
            int CoordY = Coordy;
            // The right and bottom edges are clipped to the display width and height; for example,
            // Coordx 40 with a 16-pixel-wide image gives endX 56.
            int endX = CoordX + Bs.PixelWidth;
            if (endX > DestX)
              endX = DestX;
            int endY = No_hay_base ? CoordY + Bs.PixelHeight : CoordY + Bs.PixelHeight;
            if (endY > DestY)
              endY = DestY;
            pixelDataLength = buffer.Length - pixelOffset;
            byte[] pixelData = new byte[pixelDataLength];
            for (int i = 0; i < pixelDataLength; ++i)
              pixelData[i] = buffer[pixelOffset + i];
            for (int row = 0; row < displayHeight; ++row)
            {
              for (int col = 0; col < displayHeight; ++col)
                canvas[row, col] = 0;
            }
            // BMP rows are padded to multiples of 4 bytes. For example, a 1-bpp row 20 pixels wide
            // takes (19)/32*4+4 = 4 bytes, and one 40 pixels wide takes (39)/32*4+4 = 8.
            int bmpRowBytes = (Bs.PixelWidth * Bs.Format.BitsPerPixel - 1) / 32 * 4 + 4;
            // BMP pixel rows are stored bottom-up, so source row h lands on canvas row endY-h-1. A
            // bit of 0 becomes 1 on the canvas, so the encoded image is inverted against the
            // stored bits.
            for (int h = Bs.PixelHeight - 1; h >= 0; --h)
            {
              for (int w = Bs.PixelWidth - 1; w >= 0; --w)
              {
                // For example, with a 16-row image and endY 21, source row 15 lands on canvas row
                // 5 and source row 0 on row 20.
                if (CYMEMEX_HMI_ImgMngr.ObtenBit(bmpRowBytes, h, w, pixelData) == 0)
                  canvas[endY - h - 1, CoordX + w] = 1;
                else
                  canvas[endY - h - 1, CoordX + w] = 0;
              }
            }
            int DestX1;
            int height;
            int width;
            // A vertical display is packed in 8-row bands, so endY is rounded up and CoordY down
            // to multiples of 8. For example, an image at rows 5..20 (CoordY 5, endY 21) widens to
            // rows 0..23 with endY 24. imageTopY and DestX1 keep the unrounded top and bottom.
            if (Es_Display_vertical)
            {
              int imageTopY = CoordY;
              DestX1 = endY;
              endY = DestX1 % 8 <= 0 ? DestX1 : (DestX1 / 8 + 1) * 8;
              CoordY = CoordY / 8 * 8;
              // With a base available, the rows added above the image (imageTopY-CoordY of them)
              // and below it (endY-DestX1) are filled from bBase, so the band keeps the pixels
              // already shown instead of zeros. Without a base, the canvas is copied into bBase
              // for later calls.
              if (!No_hay_base)
              {
                if (imageTopY - CoordY > 0 && CoordY >= 0)
                {
                  int row = CoordY;
                  int col = 0;
                  // The copy walks row-major and wraps to the next row when col passes
                  // displayHeight-1, for DestY times the number of added rows.
                  for (int n = 0; n < DestY * (imageTopY - CoordY); ++n)
                  {
                    canvas[row, col] = CYMEMEX_HMI_ImgMngr.bBase[row, col];
                    if (++col > displayHeight - 1.0)
                    {
                      col = 0;
                      ++row;
                    }
                  }
                }
                if (endY - DestX1 > 0)
                {
                  int row = DestX1;
                  int col = 0;
                  for (int n = 0; n < DestY * (endY - DestX1); ++n)
                  {
                    canvas[row, col] = CYMEMEX_HMI_ImgMngr.bBase[row, col];
                    if (++col > displayHeight - 1.0)
                    {
                      col = 0;
                      ++row;
                    }
                  }
                }
              }
              else
              {
                for (int row = 0; row < displayHeight; ++row)
                {
                  for (int col = 0; col < displayHeight; ++col)
                    CYMEMEX_HMI_ImgMngr.bBase[row, col] = canvas[row, col];
                }
              }
              // On a vertical display, each packed line is one image column and width is the
              // number of bytes per line, one per 8-row band; for example, the band 0..24 gives 3.
              height = Bs.PixelWidth;
              if ((endY - CoordY) % 8 > 0)
                width = (endY - CoordY) / 8 + 1;
              else
                width = (endY - CoordY) / 8;
            }
            else
            {
              // A horizontal display aligns CoordX down and endX up to multiples of 8 so that each
              // packed line is whole bytes. For example, columns 5..20 (endX 21) become 0..24,
              // giving 3 bytes per line over the image height.
              CoordX = CoordX / 8 * 8;
              if (endX % 8 > 0)
                endX = (endX / 8 + 1) * 8;
              height = Bs.PixelHeight;
              width = (endX - CoordX) / 8;
            }
            byte[] packed = new byte[width * height];
            for (int index = 0; index < packed.Length; ++index)
              packed[index] = 0;
            int packedIndex = 0;
            byte bit = 0;
            byte packedByte = 0;
            // From here on, endX and endY are inclusive last indices.
            --endX;
            --endY;
            // Vertical packing reuses height as the column cursor and DestX1 as the row cursor. It
            // starts at the rightmost column and moves left, reading each column top to bottom
            // across the band, eight rows per byte, most significant bit first. Rows above the
            // canvas (negative indices) read as 0. A byte is stored after 8 bits or at the band's
            // last row.
            if (Es_Display_vertical)
            {
              height = endX;
              for (; height >= CoordX; --height)
              {
                DestX1 = CoordY;
                int bitCount = 0;
                for (; DestX1 <= endY; ++DestX1)
                {
                  if (DestX1 < 0)
                    bit = 0;
                  else
                    bit = canvas[DestX1, height];
                  bit <<= 7 - bitCount;
                  ++bitCount;
                  packedByte |= bit;
                  if (bitCount == 8 || DestX1 == endY)
                  {
                    bitCount = 0;
                    packed[packedIndex] = packedByte;
                    bit = 0;
                    packedByte = 0;
                    ++packedIndex;
                  }
                }
              }
            }
            else
            {
              // Horizontal packing walks rows top to bottom and columns left to right, eight
              // columns per byte, most significant bit first. For example, the canvas bits
              // 1,0,1,1,0,0,0,0 in one row pack to 176.
              height = CoordY;
              for (; height <= endY; ++height)
              {
                DestX1 = CoordX;
                int bitCount = 0;
                for (; DestX1 <= endX; ++DestX1)
                {
                  bit = canvas[height, DestX1];
                  bit <<= 7 - bitCount;
                  ++bitCount;
                  packedByte |= bit;
                  if (bitCount == 8 || DestX1 == endX)
                  {
                    bitCount = 0;
                    packed[packedIndex] = packedByte;
                    bit = 0;
                    packedByte = 0;
                    ++packedIndex;
                  }
                }
              }
            }
            // On a vertical display the block spans IncrLy columns of IncrLx bytes each. CoordLy
            // counts from the right edge, matching the right-to-left walk. CoordLx is the first
            // band's byte index, or 0 when the band starts above the display. For example, columns
            // 40..55 on a 128-wide display give IncrLy 16 and CoordLy 72.
            if (Es_Display_vertical)
            {
              IncrLy = endX + 1 - CoordX;
              IncrLx = width;
              CoordLy = DestX - endX - 1;
              CoordLx = CoordY < 0 ? 0 : CoordY / 8;
            }
            else
            {
              // On a horizontal display the block has IncrLy lines of IncrLx bytes each. CoordLy
              // counts from the bottom edge; for example, rows 10..25 on a 64-high display give
              // IncrLy 16 and CoordLy 38. CoordLx is the byte column CoordX/8.
              IncrLx = (endX + 1 - CoordX) / 8;
              IncrLy = endY + 1 - CoordY;
              CoordLy = DestY - endY - 1;
              if (CoordX % 8 > 0)
                CoordX = (CoordX / 8 - 1) * 8;
              CoordLx = CoordX / 8;
            }
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\toutput=CoordLx={0}, CoordLy={1}, IncrLx={2}, IncrLy={3}, ", CoordLx, CoordLy, IncrLx, IncrLy);
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\ttotal bytes salida : pu8Datos.Length={0}", packed.Length);
            // expectedBytes is set only for images already at 1 bpp. For converted images it stays 0, so
            // this trace fires whenever output is produced.
            if (packed.Length != expectedBytes)
              Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t\tDISCREPANCIA!!");
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("");
            pu8Datos = packed;
          }
        }
      }
    }
    catch (Exception ex)
    {
      // Any exception, such as an image drawn past the canvas, is reported and gives null.
      CentralConsoleAndErrorManager.ThrowErrorDeveloper("ValueConverters - PasarBmpALst - Excepcion : " + ex.Message);
      pu8Datos = null;
    }
    return pu8Datos;
  }

  /// <summary>
  /// Writes a packed image to the trace as text, one ■ per set bit and one · per clear bit, framed
  /// by rulers of column digits and numbered rows. Width is the number of columns, and each column
  /// holds pu8Datos.Length/Width bytes. The data is read column by column with the last column
  /// stored first, which is the order PasarBmpALst produces for vertical displays.
  /// </summary>
  private static void VolcarDibujoATrazas(byte[] pu8Datos, int Width)
  {
    // For example, 48 bytes with Width 16 give 3 bytes per column, so 24 rows and 24 bits per
    // column.
    int rows = pu8Datos.Length / Width * 8;
    int bitsPerColumn = pu8Datos.Length / Width * 8;
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Clear();
    stringBuilder.AppendFormat("{0}", ' ');
    for (int index = 0; index < Width; ++index)
      stringBuilder.AppendFormat("{0}", index % 10);
    Cymemex.Common.TracerScreen.TracerScreen.WriteLine(stringBuilder.ToString());
    for (int row = 0; row < rows; ++row)
    {
      stringBuilder.Clear();
      stringBuilder.AppendFormat("|");
      for (int col = 0; col < Width; ++col)
      {
        // For example, with Width 16 and 24 bits per column, col 15 at row 10 reads bit 10, which
        // is byte 1, bit 2.
        int bitIndex = (Width - col - 1) * bitsPerColumn + row;
        int ind = bitIndex / 8;
        int ind_bit = bitIndex % 8;
        if (CYMEMEX_HMI_ImgMngr.esta_a_uno(pu8Datos, ind, ind_bit))
          stringBuilder.AppendFormat("{0}", '■');
        else
          stringBuilder.AppendFormat("{0}", '·');
      }
      stringBuilder.AppendFormat("| {0:D3}", row);
      Cymemex.Common.TracerScreen.TracerScreen.WriteLine(stringBuilder.ToString());
    }
    stringBuilder.Clear();
    stringBuilder.AppendFormat("{0}", ' ');
    for (int index = 0; index < Width; ++index)
      stringBuilder.AppendFormat("{0}", index % 10);
    Cymemex.Common.TracerScreen.TracerScreen.WriteLine(stringBuilder.ToString());
  }

  /// <summary>
  /// ind_bit counts from the most significant bit through espejo, so ind_bit 0 tests mask 128 and
  /// ind_bit 7 tests mask 1.
  /// </summary>
  private static bool esta_a_uno(byte[] pu8Datos, int ind_byte, int ind_bit)
  {
    return (pu8Datos[ind_byte] & (1 << CYMEMEX_HMI_ImgMngr.espejo[ind_bit])) != 0;
  }

  /// <summary>
  /// Origins a reference can name. GetImgOrigen produces only File, Internal, Catalog, Accessories,
  /// Resource and Undefined. FILE shares File's value, so the two compare equal.
  /// </summary>
  public enum imgOrigen
  {
    File,
    Internal,
    Catalog,
    Accessories,
    Resource,
    Undefined,
    Arrow,
    Componente,
    Defs,
    desdeCatalogoPropio,
    Geometry,
    Icon,
    imgCATALOGO,
    imgFile,
    imgHMI,
    imgSVG,
    Page,
    SingleLine,
    FILE = File,
  }

  /// <summary>
  /// Image kinds a reference can name. GetImgType yields only Image, SVG or Undefined, and
  /// GetInfoFromRef assigns SVG to every one-part reference.
  /// </summary>
  public enum imgType
  {
    Image,
    SVG,
    Undefined,
    Componentizado,
    enImageAtCatalog,
    enImagefile,
    fileSVG,
    svgText,
  }
}
