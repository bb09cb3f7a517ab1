/*
 * Holds an XML-serialized catalogue of device families, each describing how a typed model string
 * must look and how candidate file names are built from it. IHFData wraps the family list and
 * offers entry points by index or by object that check their arguments, report bad ones through
 * CentralConsoleAndErrorManager, and then delegate to the family. A family validates a model
 * through IEDModelDef, where every length limit and every ModelChars position rule must pass. It
 * builds file names through IEDFilenameDef, which runs each FileNameChars rule over a shared
 * buffer once per candidate. ModelChars caches its parsed position range after the first
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
{
  [System.SerializableAttribute()]
  public class IHFData
  {  
    /// <summary>
    /// A newly constructed instance starts with an empty list, so Count and indexing work before
    /// any family is added.
    /// </summary>
    public IHFData()
    {
      IEDFamilies = new List<IEDFamily>();
    }
      /// <summary>
      /// Each Family element in the XML maps to one entry, and list order is the index used by the
      /// idxFamily overloads.
      /// </summary>
      [System.Xml.Serialization.XmlElementAttribute("Family")]
    public List<IEDFamily> IEDFamilies { get; set; }
      /// <summary>
      /// Refills the caller's list in place with family names in list order. A family with a null
      /// or empty name is reported and skipped, so once one is skipped a name's position in names
      /// no longer matches its family index. A null list is reported and left alone.
      /// </summary>
      public void GetFamilyNames(List<string> names)
      {
          if (names != null)
          {
              names.Clear();
              for (int j = 0; j < IEDFamilies.Count(); j++)
              {
                  if (string.IsNullOrEmpty(IEDFamilies[j].name))
                      CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "GetFamilyNames: IEDFamilies[j].name cannot be null. Idex=" + j, null);
                  else
                    names.Add(IEDFamilies[j].name);
              }
          }
          else
          {
              CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "GetFamilyNames: names cannot be null", null);
          }
      }
      /// <summary>
      /// Validate typed model
      /// </summary>
      /// <param name="idxFamily">index of the family in ihf</param>
      /// <param name="model2Validate">typed model</param>
      /// <returns></returns>
      public bool ValidateModel(int idxFamily, string model2Validate)
      {
          // Both the index range and a non-empty model are checked before delegating; any failure
          // is reported and yields false rather than throwing.
          if ((idxFamily >= 0 && idxFamily < IEDFamilies.Count) && (!String.IsNullOrEmpty(model2Validate)))
          {
              return ValidateModel(IEDFamilies[idxFamily], model2Validate);
          }
          else
          {
              CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "ValidateModel: error in parameters", null);
              return false;
          }
      }
      /// <summary>
      /// Validate typed model
      /// </summary>
      /// <param name="iedFamily">ied family</param>
      /// <param name="model2Validate">typed model</param>
      /// <returns></returns>
      public bool ValidateModel(IEDFamily iedFamily, string model2Validate)
      {
          // Empty model text is rejected here with false, although IEDFamily.ValidateModel on its
          // own accepts empty text.
          if ((iedFamily != null) && (!String.IsNullOrEmpty(model2Validate)))
          {
              return iedFamily.ValidateModel(model2Validate);
          }
          else
          {
              CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "ValidateModel: error in parameters", null);
              return false;
          }
      }

      public int GetMaxModelLength(int idxFamily)
      {
          // Returns the family's exact model length, which is -1 when the Model element has no
          // length attribute; an out-of-range index is reported and falls back to 20.
          if (idxFamily >= 0 && idxFamily < IEDFamilies.Count)
          {
              return IEDFamilies[idxFamily].modelDef.len;
          }
          CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "GetMaxModelLength: error in parameters", null);
          return 20;
      }
      /// <summary>
      /// Obtains an array os possible filenames describing the model
      /// </summary>
      /// <param name="idxFamily">index of the family in ihf</param>
      /// <param name="typedModel">typed model</param>
      /// <returns>array of possible filenames</returns>
      public string[] GetFileNames(int idxFamily, string typedModel)
      {
          // Returns null rather than an empty array on a bad index or an empty model, so callers
          // must check for null.
          if ((idxFamily >= 0 && idxFamily < IEDFamilies.Count) && (!String.IsNullOrEmpty(typedModel)))
          {
              return GetFileNames(IEDFamilies[idxFamily], typedModel);
          }
          else
          {
              CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "GetIDFFileName: error in parameters", null);
              return null;
          }
      }

      /// <summary>
      /// Obtains an array of possible filenames describing the model
      /// </summary>
      /// <param name="iedFamily">ied family</param>
      /// <param name="typedModel">typed model</param>
      /// <returns>array of possible file names</returns>
      public string[] GetFileNames(IEDFamily iedFamily, string typedModel)
      {
          if ((iedFamily != null) && (!String.IsNullOrEmpty(typedModel)))
          {
              string[] filenames = iedFamily.GenerateFileNameFromModel(typedModel);
              for (int i = 0; i < filenames.Count(); ++i)
                  filenames[i] = filenames[i];
            
              return filenames;
          }
          else
          {
              CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "GetFileName: error in parameters", null);
              return null;
          }
      }
  }
 
  /// <summary>
  /// One device family: its name and type attributes, the model layout used for validation and the
  /// filename layout used to build candidate names.
  /// </summary>
  [System.SerializableAttribute()]
  public class IEDFamily 
  {

    [System.Xml.Serialization.XmlAttributeAttribute("name")]
    public string name { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("IEDType")]
    public string type { get; set; }

        /// <summary>
        /// Not serialized; exposes the buffer last built by GenerateFileNameFromModel, or an empty
        /// string until that runs.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string FileName { get { return filename; } }
        
        [System.Xml.Serialization.XmlIgnore]
        private string filename="";

        [System.Xml.Serialization.XmlElementAttribute("Model")]
    public IEDModelDef modelDef{ get; set; }

    [System.Xml.Serialization.XmlElementAttribute("FileName")]
    public IEDFilenameDef filenameDef { get; set; }
        public IEDFamily()
        {
        }

        public bool ValidateModel(string model2test)
        {
            // Empty text counts as valid at this level; only the IHFData wrappers reject it.
            if (string.IsNullOrEmpty(model2test))
                return true;
            return modelDef.Validate(model2test);
        }

        /// <summary>
        /// Without a filename definition it reports the problem and returns a one-element array
        /// whose only entry is null.
        /// </summary>
        public string[] GenerateFileNameFromModel(string modeltxt)
        {
            string[] possFileNames = new string[1];
            if (filenameDef == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Descriptive, "GenerateFileNameFromModel: error in filenameDef", null);
            }
            else
            {
                // The buffer is reset to filenameDef.len 'x' characters, so "xxxx" for length 4,
                // then passed by ref so that FileName shows whatever the definition leaves in it.
                filename = new String('x', filenameDef.len);
                possFileNames = filenameDef.GenerateFilenameFromModel(modeltxt, ref filename);
            }
            return possFileNames;
        }

    }
     
  /// <summary>
  /// All three limits start at -1, and Validate applies only a limit greater than zero, so an
  /// omitted attribute disables that check.
  /// </summary>
  [System.SerializableAttribute()]
  public class IEDModelDef{
      public IEDModelDef()
      {
          len = maxlen = minlen = -1;
      }

    [System.Xml.Serialization.XmlAttributeAttribute("length")]
    public int len { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("maxlength")]
    public int maxlen { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("minlength")]
    public int minlen { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("Char")]
    public List<ModelChars> modelDesc { get; set; }

    /// <summary>
    /// Checks exact length, then minimum, then maximum, then the character rules, returning false
    /// at the first failure; with len 6, a 5-character model fails at once even if minlen and
    /// maxlen would allow it.
    /// </summary>
    public bool Validate(string model2test)
    {
      if ((len > 0) && (model2test.Length != len))
          return false;
      if ((minlen > 0) && (model2test.Length < minlen))
          return false;
      if ((maxlen > 0) && (model2test.Length > maxlen))
          return false;
      // Every rule must pass, so rules on different positions combine as an AND.
      for (int i = 0; i < modelDesc.Count; ++i)
      {
        if (!modelDesc[i].Validate(model2test))
          return false;
      }
      return true;
    }
  }

  /// <summary>
  /// One position rule: pos names a character range of the model and Values lists the strings
  /// accepted in that range.
  /// </summary>
  [System.SerializableAttribute()]
  public class ModelChars
  {
    public ModelChars()
    {
      pos = "";
      Values = new List<OptionChars>();
    }
    [System.Xml.Serialization.XmlAttributeAttribute("pos")]
    public string pos { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("desc")]
    public string desc { get; set; }


    [System.Xml.Serialization.XmlAttributeAttribute("tooltip")]
    public string tooltip { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("Value", typeof(OptionChars))]
    public List<OptionChars> Values;
    /// <summary>
    /// minPos, maxPos and val2test are runtime state and are not serialized; a negative minPos
    /// means the range has not been parsed yet.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    private int minPos = -1;
    [System.Xml.Serialization.XmlIgnore]
    private int maxPos = -1;
    [System.Xml.Serialization.XmlIgnore]
    private string val2test = "";
    public bool Validate(string model2test)
    {
      // A rule with no position or no accepted values imposes no restriction.
      if ((string.IsNullOrEmpty(pos)) || Values.Count == 0)
        return true;
      // GetRange is called only while minPos is still negative; once it holds a start, later calls
      // reuse the cached bounds.
      if (minPos < 0)
      {
        if (!IHFDataMngr.GetRange(pos, ref minPos, ref maxPos))
          return false;
      }

      // pos is 1-based and inclusive; with range 3 to 4 this takes model2test.Substring(2, 2). A
      // model shorter than maxPos fails.
      if (model2test.Length < maxPos)
        return false;
      val2test = model2test.Substring(minPos - 1, maxPos - minPos + 1);
      // String.Compare here is case- and culture-sensitive; the range passes if it equals any one
      // of the Values.
      for (int i = 0; i < Values.Count; ++i)
      {
        if (String.Compare(val2test, Values[i].Value) == 0)
          return true;
      }
      return false;
    }

  }

  /// <summary>
  /// One accepted value: the element's text becomes Value, and desc, tooltip and modelmask come
  /// from its attributes.
  /// </summary>
  [System.SerializableAttribute()]
  public class OptionChars
  {
    [System.Xml.Serialization.XmlAttributeAttribute("desc")]
    public string desc { get; set; }
    [System.Xml.Serialization.XmlAttributeAttribute("tooltip")]
    public string tooltip { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("modelmask")]
    public string modelmask { get; set; }

    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value { get; set; }
  }

  /// <summary>
  /// Filename layout: its length, how many candidate names to produce and the character rules that
  /// fill them.
  /// </summary>
  [System.SerializableAttribute()]
  public class IEDFilenameDef
  {
    public IEDFilenameDef()
    {
        filenameDesc = new List<FileNameChars>();
    }
    [System.Xml.Serialization.XmlAttributeAttribute("length")]
    public int len { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("numPossibleFileNames")]
    public int numPossibleFileNames { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("Char")]
    public List<FileNameChars> filenameDesc { get; set; }

    /// <summary>
    /// Has no Xml attribute, so XmlSerializer handles it as an ordinary public element; it is
    /// created on the first generation and reused by later calls on the same instance.
    /// </summary>
    public string[] possibleFileNames { get; set; }

    public string[] GenerateFilenameFromModel(string modeltxt, ref string filename)
    {
        // Zero is treated as one candidate, and that count is written back to the property.
        if (numPossibleFileNames == 0)
            numPossibleFileNames = 1;
        // Pass i runs every rule with the 1-based variant number i+1 over the same buffer and then
        // stores the buffer's value. With a count of 2, the rules run with 1 and then 2, giving
        // two entries. The buffer is not reset between passes, so each pass starts from what
        // earlier passes wrote.
        for (int i = 0; i < numPossibleFileNames; ++i)
        {
            for (int j = 0; j < filenameDesc.Count; ++j)
            {
                filenameDesc[j].GenerateFilenameFromModel(modeltxt, ref filename, (i+1));
            }
            // The array is allocated once, sized by the count in effect at that moment, and kept
            // on the instance afterwards.
            if (possibleFileNames == null)
                possibleFileNames = new string[numPossibleFileNames];
            possibleFileNames[i] = filename;
        }
        return possibleFileNames;
    }
  }


}
