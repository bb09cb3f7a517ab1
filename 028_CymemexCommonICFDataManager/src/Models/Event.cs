/*
 * XML-serializable data classes for event reporting settings, dynamic modelling information, CDC
 * definitions and predefined DOIs, with validation helpers on the event settings. Event's
 * constructor fills in default syslog and file settings, and ValidateEvent runs every field check
 * through XNamesSOE helpers and also asks Texts to validate itself. CheckMaskValues compares an
 * event mask with the basic type of a data attribute, and for enum types it reads the enum
 * definition from the globally selected IED. Many classes keep flags as raw XML strings and turn
 * them into bools with bool.TryParse, so a missing or unparsable flag becomes false, except in AT,
 * where it becomes true. PredefDOIs and PredefDOI resolve intId values from comma-separated,
 * prefixed reference lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.ModelsCID;


namespace Cymemex.Common.ICFDataManager.Models
{
#region SOEChanger
#region "DataModel"


	[Serializable]
	public class Event
	{
		#region "Constructor"
		/// <summary>
		/// Creates the child objects up front, so Texts and EventMask are never null after default
		/// construction. ValidateEvent and the Is…Valid properties depend on this.
		/// AdditionalInfo.Meas is still left null.
		/// </summary>
		public Event()
		{
			EventMask = new EventMask();
			Texts = new Texts();
			AdditionalInfo = new AdditionalInfo();
		//default values
			Facility = 13;
			// Facility and Severity defaults must stay within 0..maxFacility and 0..maxSeverity,
			// or IsFacilityValid / IsSeverityValid report false for a freshly built Event.
			Severity = 6;
			SendBySyslog = XNamesSOE.tBooleanText.Yes.ToString();
			StoreInFile = XNamesSOE.tBooleanText.Yes.ToString();
			// IdSysLog defaults to the placeholder text "{intId}" rather than a literal
			// identifier. ValidateIdSysLog checks it only as a string of at most 32 characters.
			IdSysLog = "{intId}";
		}

		#endregion

		#region "Validation"

		/// <summary>
		/// Uses &amp;= rather than &amp;&amp;, so every validator runs even after one has failed.
		/// With throwError false, the result is the AND of all checks. With throwError true, any
		/// check may raise its error before the later ones run.
		/// </summary>
		public bool ValidateEvent( bool throwError = true, string additionalInfo = null )
		{
			bool isOk = true;
			isOk &= ValidateFacility( Facility, throwError, additionalInfo );
			isOk &= ValidateSeverity( Severity, throwError, additionalInfo );
			isOk &= ValidateSendBySyslog( SendBySyslog, throwError, additionalInfo );
			isOk &= ValidateStoreInFile( StoreInFile, throwError, additionalInfo );
			isOk &= ValidateIdSysLog( IdSysLog, throwError, additionalInfo );
			isOk &= Texts.ValidateTexts( throwError, additionalInfo );
			return isOk;
		}

		//Facility
		[XmlAttribute( "facility" )]
		public UInt16 Facility { get; set; }
		/// <summary>
		/// Calls ValidateFacility with the default throwError true. Any exception from CheckRange
		/// is caught inside, so reading this property yields false rather than throwing.
		/// </summary>
		[XmlIgnore]
		public bool IsFacilityValid { get { return ValidateFacility( Facility ); } }

		/// <summary>
		/// Computed once per type from the number of entries in FacilityList. A list of 24 entries
		/// gives an upper bound of 23, so the valid range is 0..23.
		/// </summary>
		static UInt16 maxFacility = (UInt16)( XNamesSOE.FacilityList.Count() - 1 );
		public bool ValidateFacility( UInt16 facility, bool throwError = true, string additionalInfo = null )
		{
			try {
				// The catch below swallows every exception from CheckRange, so this method returns
				// false instead of propagating, even when throwError is true.
				return XNamesSOE.CheckRange( facility, 0, maxFacility, "SoEEventFacility", throwError, additionalInfo );
			}
			catch ( Exception ) { return false; }
		}

		//Severity
		[XmlAttribute( "severity" )]
		public UInt16 Severity { get; set; }
		[XmlIgnore]
		public bool IsSeverityValid { get { return ValidateSeverity( Severity ); } }

		/// <summary>
		/// Upper bound is one less than the number of entries in SeverityList. For example, 8
		/// entries allow severities 0..7.
		/// </summary>
		static UInt16 maxSeverity = (UInt16)( XNamesSOE.SeverityList.Count() - 1 );
		public bool ValidateSeverity( UInt16 severity, bool throwError = true, string additionalInfo = null )
		{
			try {
				return XNamesSOE.CheckRange( severity, 0, maxSeverity, "SoEEventSeverity", throwError, additionalInfo );
			}
			catch ( Exception ) { return false; }
		}

		//SendBySyslog
		[XmlAttribute( "sendBySyslog" )]
		public string SendBySyslog { get; set; }
		[XmlIgnore]
		public bool IsSendBySyslogValid { get { return ValidateSendBySyslog( SendBySyslog ); } }

		public bool ValidateSendBySyslog( string sendBySyslog, bool throwError = true, string additionalInfo = null )
		{
			// Only names of the tBooleanText enum are accepted here. The constructor stores those
			// names through ToString(), so the defaults pass this check.
			return XNamesSOE.CheckEnumType( typeof( XNamesSOE.tBooleanText ), sendBySyslog, "SoEEventBySyslog", throwError, additionalInfo );
		}

		//StoreInFile
		[XmlAttribute( "storeInFile" )]
		public string StoreInFile { get; set; }
		[XmlIgnore]
		public bool IsStoreInFileValid { get { return ValidateStoreInFile( StoreInFile ); } }

		public bool ValidateStoreInFile( string storeInFile, bool throwError = true, string additionalInfo = null )
		{
			return XNamesSOE.CheckEnumType( typeof( XNamesSOE.tBooleanText ), storeInFile, "SoEEventInfile", throwError, additionalInfo );
		}

		//IdSysLog
		[XmlAttribute( "idSyslog" )]
		public string IdSysLog { get; set; }
		[XmlIgnore]
		public bool IsIdSysLogValid { get { return ValidateIdSysLog( IdSysLog ); } }

		public bool ValidateIdSysLog( string idSysLog, bool throwError = true, string additionalInfo = null )
		{
			// Passes a character-class pattern for printable ASCII without space, the key
			// "SoEEventIdSyslog" and the bounds 0 and 32 to CheckString. The exact error handling
			// depends on that helper.
			return XNamesSOE.CheckString( idSysLog, "^[\x21-\x7e]*", "SoEEventIdSyslog", throwError, 0, 32, additionalInfo );
		}

		#endregion
		#region "EventMask"
		/// <summary>
		/// Holds the mask that describes which values raise this event. CheckMaskValues receives a
		/// mask as a parameter instead of reading this property.
		/// </summary>
		[XmlElement( "EventMask" )]
		public EventMask EventMask { get; set; }

		/// <summary>
		/// Prüft, ob die EventMask zu einem gegebenen DataAttribute passt
		/// </summary>
		/// <param name="da"></param>
		/// <returns></returns>
		public bool CheckMaskValues( tAbstractDataAttribute da, EventMask eventMask )
		{
			// A null or empty value list imposes no restriction, so any data attribute type is
			// accepted.
			if ( !eventMask.EventVals.AnyAndNotNull() ) { return true; }

			var eventVals = eventMask.EventVals.Select( ev => ev.Value ).ToList();
			// Repeated values reject the mask before the type is looked at. For example, values
			// 1,1 return false even for a BOOLEAN attribute.
			if ( eventVals.GetDuplicates().Any() ) { return false; }

			// Matching is case-sensitive on the bType string: "BOOLEAN" is upper case, while
			// "Enum" and "Dbpos" are mixed case.
			switch ( da.bType ) {
				// Boolean-Daten sind Integer von 0 bis 1.
				case ( "BOOLEAN" ):
					return eventVals.All( val => val == 0 || val == 1 );

				// Enum-Daten kommen in allen zulässigen Werten vor.    -> ganz praktisch
				case "Enum":
					// Resolves the enum type through the globally selected IED's SCL templates, so
					// the result depends on which IED is currently selected.
					var daEnum = DataSource.ICF.SelectedIED.RelatedSCL.DataTypeTemplates.GetEnumtype( da.type );
					// Each mask value is compared as text with the enum's ord strings. Value 2
					// matches only an EnumVal whose ord is exactly "2".
					return eventVals.All( val => daEnum.EnumVal.Any( en => en.ord == val.ToString() ) );

				// Dbpos-Daten sind Integer von 0 bis 3.    -> OK ( 00, 01, 10 und 11 )
				case "Dbpos":
					return eventVals.All( val => val >= 0 && val <= 3 );

				// Any other basic type, such as a numeric measurement, makes every non-empty mask
				// invalid.
				default:
					return false;
			}
		}

		#endregion
		#region "Texts and AdditionalInfo"
		[XmlElement( "Texts" )]
		public Texts Texts { get; set; }

		[XmlElement( "AdditionalInfo" )]
		public AdditionalInfo AdditionalInfo { get; set; }
		#endregion
	}


	#region "EventMask"
	[Serializable]
	public class EventMask
	{
		public EventMask()
		{
			EventVals = new List<EventVal>();
			// Setting "No" here matches the DefaultValue attribute below. XmlSerializer therefore
			// omits includeAll when it still has this default.
			IncludeAll = XNamesSOE.tBooleanText.No.ToString();
		}

		#region "Validation"
		[XmlAttribute( "includeAll" )]
		[System.ComponentModel.DefaultValue( "No" )]
		public string IncludeAll { get; set; }

		[XmlIgnore]
		public bool IsIncludeAllValid { get { return ValidateIncludeAll( IncludeAll ); } }

		/// <summary>
		/// Unlike the Event validators, this one takes no additionalInfo and reports under the key
		/// "includeAll".
		/// </summary>
		public bool ValidateIncludeAll( string includeAll, bool throwError = true )
		{
			return XNamesSOE.CheckEnumType( typeof( XNamesSOE.tBooleanText ), includeAll, "includeAll", throwError );
		}
		#endregion

		[XmlElement( "EventVal" )]
		public List<EventVal> EventVals { get; set; }
	}
	#endregion

	[Serializable]
	public class EventVal
	{
		public EventVal()
		{
		}

		/// <summary>
		/// Serialized as the element's text. Each EventVal element carries one signed 16-bit value
		/// that CheckMaskValues compares against type ranges.
		/// </summary>
		[XmlText]
		public Int16 Value { get; set; }
	}
	[Serializable]
	public class Texts
	{
		public Texts()
		{
			//Default Wert
			TextSyslog = "{desc}|{acronym}|{quality}";
			// Both templates default to the same pipe-separated placeholder pattern, which fits
			// within the 128-character limit checked below.
			TextFile = "{desc}|{acronym}|{quality}";
		}

		/// <summary>
		/// Uses &amp;= so that both text checks run even when the first one fails.
		/// </summary>
		public bool ValidateTexts( bool throwError = true, string additionalInfo = null )
		{
			bool isOk = true;
			isOk &= ValidateTextSyslog( TextSyslog, throwError, additionalInfo );
			isOk &= ValidateTextFile( TextFile, throwError, additionalInfo );
			return isOk;
		}
		[XmlAttribute( "textSyslog" )]
		public string TextSyslog { get; set; }

		[XmlIgnore]
		public bool IsTextSyslogValid { get { return ValidateTextSyslog( TextSyslog ); } }

		public bool ValidateTextSyslog( string textSyslog, bool throwError = true, string additionalInfo = null )
		{
			// The pattern covers the full 0x00–0xFF character range, so in practice only the
			// 0..128 bounds passed to CheckString constrain this value.
			return XNamesSOE.CheckString( textSyslog, "^[\x00-\xff]*", "SoEEventTextSyslog", throwError, 0, 128, additionalInfo );
		}

		[XmlAttribute( "textFile" )]
		public string TextFile { get; set; }

		[XmlIgnore]
		public bool IsTextFileValid { get { return ValidateTextFile( TextFile ); } }

		public bool ValidateTextFile( string textFile, bool throwError = true, string additionalInfo = null )
		{
			return XNamesSOE.CheckString( textFile, "^[\x00-\xff]*", "SoEEventTextFile", throwError, 0, 128, additionalInfo );
		}
	}

	[Serializable]
	public class AdditionalInfo
	{
		public AdditionalInfo()
		{
		}

		/// <summary>
		/// Not initialized by the constructor, so Meas stays null unless the XML contains Meas
		/// elements or code assigns it.
		/// </summary>
		[XmlElement( "Meas" )]
		public List<Meas> Meas { get; set; }

	}


	[Serializable]
	public class Meas
	{
		public Meas()
		{
		}

		/// <summary>
		/// Convenience constructor for code. XmlSerializer uses the parameterless one and then sets
		/// Group from the "group" attribute.
		/// </summary>
		public Meas( byte group )
		{
			Group = group;
		}

		[XmlAttribute( "group" )]
		public byte Group { get; set; }
	}


	#endregion
	#region "DynamicModellingInfo"
	/// <summary>
	/// Groups the special LN, DO and DA lists read from XML. None of them is initialized, so absent
	/// sections deserialize as null.
	/// </summary>
	[Serializable]
	public class DynamicModellingInfo
	{
		[XmlElement( "SpecialLNs" )]
		public SpecialLNs specialLNs { get; set; }

		[XmlElement( "SpecialDOs" )]
		public SpecialDOs specialDOs { get; set; }

		[XmlElement( "SpecialDAs" )]
		public SpecialDAs specialDAs { get; set; }
	}
	#region "SpecialLN"
	[Serializable]
	public class SpecialLNs
	{
		[XmlElement( "LN" )]
		public List<SpecialLN> SpecialLN { get; set; }
	}


	[Serializable]
	public class SpecialDOs
	{

		[XmlElement( "DO" )]
		public List<SpecialDO> SpecialDO { get; set; }
	}

	[Serializable]
	public class SpecialDAs
	{

		[XmlElement( "DA" )]
		public List<SpecialDA> SpecialDA { get; set; }
	}

	[Serializable]
	public class SpecialLN
	{
		private string unsupportedField;
		private string lNClassField;

		/// <summary>
		/// bool.TryParse accepts "true" or "false" in any letter case. Null, empty text or "1" all
		/// fail to parse, so the result is false.
		/// </summary>
		public bool Unsupported
		{
			get
			{
				bool unsupported;
				if ( !bool.TryParse( _unsupported, out unsupported ) ) { return false; }
				return unsupported;
			}
		}

		[XmlAttribute( "lnClass" )]
		public string LnClass
		{
			get
			{
				return this.lNClassField;
			}
			set
			{
				this.lNClassField = value;
			}
		}

		/// <summary>
		/// Raw attribute text. The underscore-prefixed name keeps it separate from the computed
		/// Unsupported flag, which is read-only and not serialized.
		/// </summary>
		[XmlAttribute( "unsupported" )]
		public string _unsupported
		{
			get
			{
				return this.unsupportedField;
			}
			set
			{
				this.unsupportedField = value;
			}
		}

		[XmlElement( "DOI" )]
		public List<SpecialDOI> SpecialDOI { get; set; }
	}

	[Serializable]
	public class SpecialDOI
	{
		private string nameField;
		private string mandatoryField;
		private string configurableField;
		private string unsupportedField;

		/// <summary>
		/// Like the other flags in this class, a missing or unparsable attribute counts as false.
		/// </summary>
		public bool Mandatory
		{
			get
			{
				bool mandatory;
				if ( !bool.TryParse( _mandatory, out mandatory ) ) { return false; }
				return mandatory;
			}
		}

		public bool Configurable
		{
			get
			{
				bool configurable;
				if ( !bool.TryParse( _configurable, out configurable ) ) { return false; }
				return configurable;
			}
		}

		public bool Unsupported
		{
			get
			{
				bool unsupported;
				if ( !bool.TryParse( _unsupported, out unsupported ) ) { return false; }
				return unsupported;
			}
		}

		[XmlAttribute( "name" )]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		[XmlAttribute( "mandatory" )]
		public string _mandatory
		{
			get
			{
				return this.mandatoryField;
			}
			set
			{
				this.mandatoryField = value;
			}
		}

		[XmlAttribute( "configurable" )]
		public string _configurable
		{
			get
			{
				return this.configurableField;
			}
			set
			{
				this.configurableField = value;
			}
		}

		[XmlAttribute( "unsupported" )]
		public string _unsupported
		{
			get
			{
				return this.unsupportedField;
			}
			set
			{
				this.unsupportedField = value;
			}
		}
	}


	[Serializable]
	public class SpecialDO
	{
		private string unsupportedField;
		private string configurableField;
		private string nameField;
		/// <summary>
		/// Backing field for the cymemexCDC attribute. DefaultValue("") lets XmlSerializer omit the
		/// attribute when it is empty.
		/// </summary>
		private string cymemexCDC;

		public bool Configurable
		{
			get
			{
				bool configurable;
				if ( !bool.TryParse( _configurable, out configurable ) ) { return false; }
				return configurable;
			}
		}

		public bool Unsupported
		{
			get
			{
				bool unsupported;
				if ( !bool.TryParse( _unsupported, out unsupported ) ) { return false; }
				return unsupported;
			}
		}

		[XmlAttribute( "name" )]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		[XmlAttribute( "unsupported" )]
		public string _unsupported
		{
			get
			{
				return this.unsupportedField;
			}
			set
			{
				this.unsupportedField = value;
			}
		}

		[XmlAttribute( "configurable" )]
		public string _configurable
		{
			get
			{
				return this.configurableField;
			}
			set
			{
				this.configurableField = value;
			}
		}

		[XmlAttribute( "cymemexCDC" )]
		[System.ComponentModel.DefaultValue( "" )]
		public string CymemexCDC
		{
			get
			{
				return this.cymemexCDC;
			}
			set
			{
				this.cymemexCDC = value;
			}
		}

		[XmlElement( "DAI" )]
		public List<DAI_SpecialDOI> dai { get; set; }

		/// <summary>
		/// Nested DAI entry of a special DO. The flag here stays a plain string, with no bool
		/// conversion.
		/// </summary>
		public class DAI_SpecialDOI
		{
			[XmlAttribute( "name" )]
			public string name { get; set; }
			[XmlAttribute( "configurable" )]
			public string configurable { get; set; }
			[XmlAttribute()]
			public string value { get; set; }

			/// <summary>
			/// Form Unqualified means the att element is written and read without a namespace
			/// prefix.
			/// </summary>
			[XmlElement( "att", Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
			public att Att { get; set; }
		}

		public class att
		{
			[XmlElement]
			public string valKind { get; set; }
			[XmlElement]
			public string valImport { get; set; }
		}
	}

	[Serializable]
	public class SpecialDA
	{
		private string nameField;
		private string configurableField;
		private string optionalField;
		private string valueField;

		public bool Configurable
		{
			get
			{
				bool configurable;
				if ( !bool.TryParse( _configurable, out configurable ) ) { return false; }
				return configurable;
			}
		}

		public bool Optional
		{
			get
			{
				bool optional;
				if ( !bool.TryParse( _optional, out optional ) ) { return false; }
				return optional;
			}
		}

		/// <summary>
		/// Reading this property replaces a null _value with "", so the first read changes the
		/// stored field. Because of DefaultValue(""), the value attribute is then still omitted on
		/// serialization.
		/// </summary>
		public string Value
		{
			get
			{
				if ( string.IsNullOrEmpty( _value ) ) { _value = ""; }
				return _value;
			}
		}
		[XmlAttribute( "name" )]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		[XmlAttribute( "configurable" )]
		public string _configurable
		{
			get
			{
				return this.configurableField;
			}
			set
			{
				this.configurableField = value;
			}
		}

		[XmlAttribute( "optional" )]
		public string _optional
		{
			get
			{
				return this.optionalField;
			}
			set
			{
				this.optionalField = value;
			}
		}

		[XmlAttribute( "value" )]
		[System.ComponentModel.DefaultValue( "" )]
		public string _value
		{
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}
	}

	#endregion
	#endregion
	#region "CDCS"
	/// <summary>
	/// Container for the CDC definitions together with the type paths, subtype stereotypes and
	/// 61850 references read from the same XML.
	/// </summary>
	[Serializable]
	public class CDCS
	{
		[XmlElement( "CDC" )]
		public List<UserCDC> CDC { get; set; }

		[XmlElement()]
		public TypePaths TypePaths { get; set; }

		[XmlElement()]
		public SubTypeStereotypes SubTypeStereotypes { get; set; }

		[XmlElement()]
		public T61850Refs T61850Refs { get; set; }
	}

	[Serializable]
	public class UserCDC
	{
		[XmlAttribute]
		public string id { get; set; }

		[XmlAttribute]
		public string idType { get; set; }

		[XmlAttribute]
		public string variant { get; set; }
		/// <summary>
		/// Ignored by XmlSerializer, so it is not filled from the variant attribute. It stays null
		/// unless code assigns it.
		/// </summary>
		[XmlIgnore]
		public List<string> Variants { get; set; }

		[XmlElement()]
		public List<NotSupportedDAs> NotSupportedDAs { get; set; }

		[XmlElement()]
		public List<NotSupportedBDAs> NotSupportedBDAs { get; set; }

		[XmlElement( "At" )]
		public List<AT> At { get; set; }

		[XmlElement]
		public List<MustExistDAs> MustExistDAs { get; set; }

		[XmlElement]
		public List<MustExistBDAs> MustExistBDAs { get; set; }
	}


	[Serializable]
	public class AT
	{
		private string nameField;

		private string descField;

		private string reftypeField;

		private string typeField;

		private string tooltipField;

		private string synchField;

		private string mainField;

		private string sdotypeField;

		private string btypeField;

		[XmlElement( "Condition" )]
		public List<Cond> Conditions { get; set; }

		[XmlElement( "Ref" )]
		public List<Ref> Ref { get; set; }

		[XmlAttribute( "name" )]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		[XmlAttribute( "desc" )]
		public string Desc
		{
			get
			{
				return this.descField;
			}
			set
			{
				this.descField = value;
			}
		}

		[XmlAttribute( "reftype" )]
		public string Reftype
		{
			get
			{
				return this.reftypeField;
			}
			set
			{
				this.reftypeField = value;
			}
		}

		[XmlAttribute( "type" )]
		public string Type
		{
			get
			{
				return this.typeField;
			}
			set
			{
				this.typeField = value;
			}
		}

		[XmlAttribute( "tooltip" )]
		public string Tooltip
		{
			get
			{
				return this.tooltipField;
			}
			set
			{
				this.tooltipField = value;
			}
		}

		[XmlAttribute( "synch" )]
		public string Synch
		{
			get
			{
				return this.synchField;
			}
			set
			{
				this.synchField = value;
			}
		}

		[XmlAttribute( "main" )]
		public string Main
		{
			get
			{
				return this.mainField;
			}
			set
			{
				this.mainField = value;
			}
		}

		[XmlAttribute( "sdotype" )]
		public string Sdotype
		{
			get
			{
				return this.sdotypeField;
			}
			set
			{
				this.sdotypeField = value;
			}
		}

		[XmlAttribute( "btype" )]
		public string Btype
		{
			get
			{
				return this.btypeField;
			}
			set
			{
				this.btypeField = value;
			}
		}

		[XmlAttribute( "default" )]
		public string Default { get; set; }
		[XmlAttribute( "multiple" )]
		public string Multiple { get; set; }
		[XmlAttribute( "condition" )]
		public string Condition { get; set; }

		[XmlAttribute( "configurable" )]
		public string _configurable { get; set; }

		/// <summary>
		/// Unlike the other flags in this file, a missing or unparsable attribute makes this true,
		/// so a type attribute counts as configurable unless it explicitly says false.
		/// </summary>
		[XmlIgnore]
		public bool Configurable
		{
			get
			{
				bool configurable;
				if ( !bool.TryParse( _configurable, out configurable ) ) { return true; }
				return configurable;
			}
		}

		/// <summary>
		/// Takes the text before the first colon. "Mode:on" yields "Mode". A null Condition throws
		/// NullReferenceException here.
		/// </summary>
		[XmlIgnore]
		public string ConditionName { get { return Condition.Split( ':' )[0]; } }
		/// <summary>
		/// Takes the second colon-separated part. "Mode:on" yields "on", "a:b:c" yields "b", and a
		/// condition without a colon throws IndexOutOfRangeException.
		/// </summary>
		[XmlIgnore]
		public string ConditionVal { get { return Condition.Split( ':' )[1]; } }


		[XmlElement( "DAName" )]
		public DAName DAName { get; set; }
	}

	public class DAName
	{
		[XmlAttribute( "references" )]
		public string References { get; set; }

		[XmlAttribute( "condition" )]
		public string Condition { get; set; }

		/// <summary>
		/// The element text is typed as normalizedString for the XML schema, while the references
		/// and condition attributes qualify when this alternate name applies.
		/// </summary>
		[XmlText( DataType = "normalizedString" )]
		public string AlternateName { get; set; }
	}



	/// <summary>
	/// Target/value pair used by AT.Conditions. Ref.Conditions uses a differently named Condition
	/// type.
	/// </summary>
	[Serializable]
	public class Cond
	{
		[XmlAttribute( "target" )]
		public string Target { get; set; }

		[XmlAttribute( "value" )]
		public string Value { get; set; }
	}

	[Serializable]
	public class Ref
	{
		[XmlElement( "Condition" )]
		public List<Condition> Conditions { get; set; }

		[XmlAttribute( "id" )]
		public string Id { get; set; }

		[XmlAttribute( "name" )]
		public string Name { get; set; }

		[XmlAttribute( "desc" )]
		public string Desc { get; set; }

		[XmlAttribute( "reftype" )]
		public string Reftype { get; set; }

		[XmlAttribute( "type" )]
		public string Type { get; set; }

		[XmlAttribute( "tooltip" )]
		public string Tooltip { get; set; }
	}


	[Serializable]
	public class ConditionedBase
	{
		[XmlAttribute]
		public string condition { get; set; }

		[XmlText]
		public string Value { get; set; }

		/// <summary>
		/// Splits the element text on commas with no trimming. "stVal,q" gives "stVal" and "q", "a,
		/// b" keeps the leading space on " b", and a null Value throws.
		/// </summary>
		[XmlIgnore]
		public string[] Values { get { return Value.Split( ',' ); } }
	}

	[Serializable]
	public class NotSupportedDAs : ConditionedBase
	{
	}

	[Serializable]
	public class NotSupportedBDAs : ConditionedBase
	{
	}

	[Serializable]
	public class MustExistDAs : ConditionedBase
	{
	}

	[Serializable]
	public class MustExistBDAs : ConditionedBase
	{
	}

	[Serializable]
	public class SubTypeStereotypes
	{
		[XmlElement( "SubType" )]
		public List<SubTypeStereotype> SubType { get; set; }

		[Serializable]
		public class SubTypeStereotype
		{
			[XmlAttribute( "id" )]
			public string Id { get; set; }

			[XmlText]
			public string Value { get; set; }
		}
	}

	[Serializable]
	public class TypePaths
	{
		[XmlElement( "typePath" )]
		public List<TypePath> typePath { get; set; }


		/// <summary>
		/// SingleOrDefault returns null when no entry has this typeId. It throws
		/// InvalidOperationException when two entries share it, and ArgumentNullException when
		/// typePath is null.
		/// </summary>
		public string GetTypePathValue( string type )
		{
			var tPath = typePath.SingleOrDefault( tPath1 => tPath1.typeId == type );
			if ( tPath != null )
				return tPath.Value;
			return null;
		}
		[System.SerializableAttribute()]
		public class TypePath
		{
			[XmlAttribute]
			public string typeId { get; set; }

			[XmlText]
			public string Value { get; set; }
		}
	}
	#endregion
	#region "T61850Refs"
	[Serializable]
	public class T61850Refs
	{
		[XmlElement()]
		public List<T61850RefsDO> DO { get; set; }

		[SerializableAttribute()]
		public class T61850RefsDO
		{
			[XmlAttribute( "name" )]
			public string Name { get; set; }

			[XmlAttribute( "cdc" )]
			public string cdc { get; set; }

			[XmlAttribute( "lnClass" )]
			public string lnClass { get; set; }

			[XmlText()]
			public string Value { get; set; }
		}
	}

	[Serializable]
	public class PredefDOIs
	{
		[XmlElement()]
		public List<PredefDOI> DOI { get; set; }

		/// <summary>
		/// The raw references string must contain "w:" plus the reference, and the parsed list must
		/// have exactly one entry. "w:Pos" matches reference "Pos", but "w:Pos,r:Beh" does not.
		/// Because Contains is a substring test, "w:Pos" also matches "Po". No match gives "", and
		/// more than one match throws InvalidOperationException.
		/// </summary>
		public string GetIntIDWithReference( string reference )
		{
			return DOI.SingleOrDefault( predfDOI => predfDOI.references.Contains( "w:" + reference ) && predfDOI.ReferencesList.AnyAndNotNull() && predfDOI.ReferencesList.Count() == 1 )?.intId ?? "";
		}

		/// <summary>
		/// Plain substring test on the raw references text, with no prefix check, so several intIds
		/// can come back. The sequence is deferred and only runs when enumerated.
		/// </summary>
		public IEnumerable<string> GetIntIDsWithReference( string reference )
		{
			return DOI.Where( predfDOI => predfDOI.references.Contains( reference ) ).WhereNotNull().Select( at => at.intId );
		}
	}

	public class PredefDOI
	{
		const char separator = ',';
		[XmlAttribute]
		public string intId { get; set; }

		[XmlAttribute]
		public string references { get; set; }

		[XmlIgnore]
		public List<string> ReferencesList
		{
			get
			{
				// Builds a new list on every read. "w:Pos,Beh" becomes "Pos" and "Beh". A null or
				// empty references attribute returns null instead of an empty list.
				if ( !string.IsNullOrEmpty( references ) ) { return references.Split( separator ).Select( r => ParseRef( r ) ).ToList(); }
				return null;
			}
		}

		/// <summary>
		/// Drops the prefix before the first colon. "w:Pos" gives "Pos", "a:b:c" gives "b", and
		/// text without a colon is returned unchanged.
		/// </summary>
		private string ParseRef( string r )
		{
			var a = r.Split( ':' );
			if ( a.Count() > 1 ) { return a[1]; }
			return a[0];
		}
	}
	#endregion
	#region "UserDOIS"
	[Serializable]
	public class UserDOIS : DataUnit
	{
		public UserDOIS()
		{
			DOI = new List<DOI>();
		}

		#region "Data"

		[XmlElement( "DOI" )]
		public List<DOI> DOI { get; set; }

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get {
				// Copies the DOI list into a new ObservableCollection on every access. Adding or
				// removing items there does not change DOI, and later changes to DOI are not
				// reflected in an earlier copy.
				return new ObservableCollection<DataUnit>( DOI.Cast<DataUnit>() );
			}
		}
		#endregion
	}
	#endregion
	#endregion
}
