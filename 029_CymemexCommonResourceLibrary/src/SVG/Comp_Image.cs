/*
 * Image part of a figure that makes sure its picture file ends up in the temporary images folder
 * under a short name. The constructor first turns an inline base64 source into a file through
 * ParseEmbeddedImage. It then copies an existing source file into that folder when no equal copy
 * is already there, and keeps the resulting name in Source. Img builds the WPF Image from that
 * folder when it is read, falling back to a warning picture when the file is missing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Services;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class Comp_Image : AnyFigureComponent
    {
        public String Source
        {
            get { return _Source; }
            set { _Source = value; }
        }
        public Point Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        public Size ImgSize
        {
            get { return _ImgSize; }
            set { _ImgSize = value; }
        }
        /// <summary>
        /// When no image has been assigned, a new Image is built on every read and is not stored,
        /// so repeated reads return different objects. If the constructor failed, it assigned the
        /// not-found picture, and that picture is returned instead.
        /// </summary>
        public Image Img
        {
            get 
            {
                if (_Img == null)
                    return Create_Image(ImgSize, Source);
                else
                    return _Img; 
            }
            set { _Img = value; }
        }

        private Image Create_Image(Size ImgSiz, string ImgSource)
        {
            // The source is simply appended to the folder path, so by this point it must be a bare
            // file name.
            string fullPath = GlobalVariables.IToolTempImagesFolderPath + ImgSource;
            if (!File.Exists(fullPath))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.WARNING,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                    "Create_Image: File <" + fullPath + "> not found");
                // A missing file gives a warning picture, but an exception while loading gives
                // null, so callers must handle both results.
                return CYMEMEX_HMI_ImgMngr.GetImageForWarning();
            }

            try
            {
                Image img = new Image
                {
                    Width = ImgSiz.Width, 
                    Height = ImgSiz.Height, 
                    Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(fullPath)), 
                    Stretch = Stretch.Uniform,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                return img;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.WARNING,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                    "Create_Image: Exception <" + ex.Message + "> handling img <" + ImgSource + ">");
                return null;
            }
        }
        private String _Source;
        private Point _Position;
        private Size _ImgSize;
        private Image _Img;

        /// <summary>
        /// ImgSource is passed by ref so the caller receives the short name that is written into
        /// _Source.
        /// </summary>
        public Comp_Image(Point ImgPos, Size ImgSiz, ref string ImgSource)
        {
            GraphType = Tool.Image;
            _Source = ImgSource;
            _Position = ImgPos;
            _ImgSize = ImgSiz;

            try
            {
                // Primero, comprobar si es imagen embebida y tratarla
                if (ParseEmbeddedImage(ref ImgSource)) _Source = ImgSource;

                string neucustomfilename = GlobalVariables.IToolTempImagesFolderPath + ImgSource;
                // File.Exists tests ImgSource as given, which is a full path or a path relative to
                // the working directory. The copy is skipped when the temp folder already holds a
                // file with that name and equal contents.
                if (File.Exists(ImgSource))
                    {
                    // Both the ref parameter and _Source get the new short name here.
                    if (!File.Exists(neucustomfilename) || !FileUtils.FilesAreEqual(ImgSource, neucustomfilename))
                        {
                        // Copiar el fichero origen al directorio temporal
                        neucustomfilename = CYMEMEX_Path.CopyImageFile2TempDir(ImgSource);
                        // Dejar en ImgSource pero sólo el Nombre del fichero, sin el path
                        ImgSource = CYMEMEX_Path.ExtractFilenameFromFullPath(neucustomfilename);
                        // Keeps _Source in step with the ref parameter so that Create_Image later
                        // finds the copied file.
                        _Source = ImgSource;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the not-found picture is stored in _Img, which makes the Img
                // getter return it instead of loading Source.
                if (_Img == null) _Img = new Image();
                _Img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(CYMEMEX_HMI_ImgMngr.GetUriForImageNotFound());
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS,
                    "Comp_Image: unable to proccess file <" + ImgSource + "> " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true only after writing the decoded bytes to a temp file and replacing ImgSource
        /// with that file's name. It returns false with ImgSource unchanged for a non-embedded
        /// source, an unexpected encoding, an extension with invalid characters or "..", and any
        /// exception.
        /// </summary>
        public bool ParseEmbeddedImage(ref string ImgSource)
        {
            if (CYMEMEX_HMI_ImgMngr.IsEmbeddedImage(ImgSource))
            {
                try {
                    // El src="data:image/png;base64,iVBORw0KGgoAAAANSU
                    // La primera parte "image/png" describe el tipo de imagen incrustada.
                    // La segunda parte "base64" describe la codificación utilizada.
                    // La cadena de la imagen debe de tener la codificación en BASE64
                    int indexExtension = ImgSource.IndexOf(";");
                    // A missing ';' or ',', or a ',' that comes before the ';', makes a Substring
                    // index or length negative. The resulting exception is caught below and
                    // returns false.
                    int indexEncoding = ImgSource.IndexOf(",");
                    // Extraer la extensión de la imagen
                    string Ext = ImgSource.Substring(Constants.prefixEmbebedImgData.Length, indexExtension-Constants.prefixEmbebedImgData.Length);
                    // Lowercased here and then compared case-insensitively, so a mixed-case
                    // encoding name is accepted.
                    string Enc = ImgSource.Substring(indexExtension + 1, indexEncoding - indexExtension - 1).ToLower();
                    string imgFile = ImgSource.Substring(indexEncoding + 1);
                    if (string.Compare(Enc, Constants.baseEmbebedImgData, true) != 0)
                        {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.WARNING,
                            CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                            "ParseEmbeddedImage: unhandled codification <" + Enc + ">");
                        return false;
                    }
                    // The extension becomes part of a file name, so it is rejected if it is not a
                    // valid name or could point outside the temp folder.
                    if (Ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Ext.Contains(".."))
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.WARNING,
                            CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                            "ParseEmbeddedImage: invalid image type <" + Ext + ">");
                        return false;
                    }

                    // Pasar de string BASE64 a array de bytes
                    Byte[] imgdata = System.Convert.FromBase64String(imgFile);

                    // Construir la cadena de texto para el nombre del fichero temporal
                    // Constants.prefixEmbebedImgTempFile+<hash>.Ext 
                    ImgSource = Constants.prefixEmbebedImgTempFile + imgdata.GetHashCode().ToString() + "." + Ext;
                    // ImgSource now holds only the file name, so the full path is built again for
                    // the write.
                    CYMEMEXFileMngr.SaveArrayOfBytes2File(imgdata, 0, GlobalVariables.IToolTempImagesFolderPath + ImgSource);
                    return true;
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.WARNING,
                        CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                        "ParseEmbeddedImage: exception <" + ex.Message + ">");
                    return false;
                }
            }
            else return false;
        }
        /// <summary>
        /// Images have no outline, so an empty rectangle is returned.
        /// </summary>
        public override Geometry DameGeometry()
        {
            return new RectangleGeometry();
        }
    }
}
