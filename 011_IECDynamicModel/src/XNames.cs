/*
 * Gathers, as compile-time string constants, the element and attribute names this model uses.
 * PascalCase values such as "LNClass" or "ServiceCDC" sit beside camelCase ones such as "presCond"
 * or "typeKind". No member holds state or logic, so callers read them as XNames.NAME and similar.
 * Each value is matched exactly, letter case included.
 */
namespace IECDynamicModel
{
  /// <summary>
  /// Declared as a struct whose members are all const, so it carries no instance data; const values
  /// are copied into calling code at compile time, and an edited value reaches another assembly
  /// only after that assembly is rebuilt.
  /// </summary>
  public struct XNames
  {
    public const string NS = "NS";
    public const string NSDOC = "NSDoc";

    #region Services

    public const string SERVICENS = "ServiceNS";

    #endregion

    public const string CHANGES = "Changes";
    public const string DEPENDSON = "DependsOn";

    public const string ABBREVIATIONS = "Abbreviations";
    public const string ABBREVIATION = "Abbreviation";

    public const string ENUMERATIONS = "Enumerations";
    public const string ENUMERATION = "Enumeration";
    public const string LITERAL = "Literal";

    public const string LNCLASSES = "LNClasses";
    public const string ABSTRACTLNCLASS = "AbstractLNClass";
    public const string LNCLASS = "LNClass";

    public const string DATAOBJECT = "DataObject";

    public const string CONSTRUCTEDATTRIBUTES = "ConstructedAttributes";
    public const string CONSTRUCTEDATTRIBUTE = "ConstructedAttribute";
    public const string SUBDATAATTRIBUTE = "SubDataAttribute";

    public const string CDCS = "CDCs";
    /// <summary>
    /// CDC and LCDC differ only in letter case; ordinal comparison, the default for string
    /// equality, treats "CDC" and "cdc" as different names, so each lookup must pick the matching
    /// constant.
    /// </summary>
    public const string CDC = "CDC";
    // This element is used on services models but on the Services section exists the ServiceCDC element
    public const string LCDC = "cdc";

    public const string SUBDATAOBJECT = "SubDataObject";

    #region Services

    public const string DATAATTRIBUTE = "DataAttribute";
    public const string SERVICEPARAMETER = "ServiceParameter";
    public const string DOC = "Doc";

    #endregion

    public const string SERVICECONSTRUCTEDATTRIBUTE = "ServiceConstructedAttribute";
    public const string SERVICECDC = "ServiceCDC";
    public const string SERVICEDATAATTRIBUTE = "ServiceDataAttribute";

    public const string ID = "id";
    public const string VERSION = "version";
    public const string REVISION = "revision";
    public const string RELEASE = "release";

    public const string UMLVERSION = "umlVersion";
    public const string UMLDATE = "umlDate";

    public const string LANG = "lang";

    public const string TISSUES = "tissues";
    public const string NAME = "name";

    #region DescID attribute

    public const string DESCID = "descID";
    public const string TITLEID = "titleID";
    public const string LITERALVAL = "literalVal";

    #endregion

    public const string DEPRECATED = "deprecated";

    public const string BASE = "base";
    public const string CANHAVELOG = "canHaveLOG";

    public const string TYPE = "type";
    public const string UNDERLYINGTYPE = "underlyingType";
    public const string UNDERLYINGTYPEKIND = "underlyingTypeKind";
    /// <summary>
    /// Several names extend others: "presCondArgs" begins with "presCond" and "presCondArgsID"
    /// begins with "presCondArgs", so a StartsWith("presCond") test would hit all three, while
    /// exact equality keeps them apart.
    /// </summary>
    public const string PRESCOND = "presCond";
    public const string PRESCONDARGS = "presCondArgs";

    #region PresCondArgsID attribute

    public const string PRESCONDARGSID = "presCondArgsID";

    #endregion

    /// <summary>
    /// The ds-prefixed trio mirrors presCond, presCondArgs and presCondArgsID in the same spelling
    /// pattern.
    /// </summary>
    public const string DSPRESCOND = "dsPresCond";
    public const string DSPRESCONDARGS = "dsPresCondArgs";

    #region DspresCondArgsID ettribute

    public const string DSPRESCONDARGSID = "dsPresCondArgsID";

    #endregion

    public const string TRANSIENT = "transient";

    /// <summary>
    /// typeKind is likewise a prefix of typeKindParameterized.
    /// </summary>
    public const string TYPEKIND = "typeKind";
    public const string TYPEKINDPARAMETERIZED = "typeKindParameterized";

    public const string MINVALUE = "minValue";
    public const string MAXVALUE = "maxValue";
    public const string DEFAULTVALUE = "defaultValue";
    public const string STATISTICS = "statistics";
    public const string ENUMPARAMETERIZED = "enumParameterized";
    public const string VARIANT = "variant";

    public const string ISARRAY = "isArray";
    public const string MININDEX = "minIndex";

    public const string SIZEATTRIBUTE = "sizeAttribute";

    #region 1559 -- maxindex

    public const string MAXINDEXATTRIBUTE = "maxIndexAttribute";

    #endregion

    public const string FC = "fc";

    public const string DCHG = "dchg";
    public const string DUPD = "dupd";
    public const string QCHG = "qchg";

    public const string INFORMATIVE = "informative";
  }
}
