/*
 * Declares managed views of two Excel COM interfaces, for a workbook and a worksheet, and four
 * Excel enumerations. Each interface is a ComImport dual interface identified by its Guid, so a
 * COM object from Excel can be cast to it and its members called. The workbook gives Sheets and
 * Worksheets collections, and the worksheet gives Cells, UsedRange and a Range indexer that return
 * Range objects. Enum values stay as declared because COM calls carry them as plain numbers.
 */
namespace Excel {
	using System;
	
	
	/// <summary>
	/// The runtime passes this Guid to QueryInterface when a COM object is cast to the interface.
	/// ComImport marks the interface as defined in COM rather than in managed code. InterfaceIsDual
	/// lets members be reached through the vtable and through IDispatch by their DispId.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("000208DA-0000-0000-C000-000000000046")]
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4432)))]
	public interface _Workbook {
		
		/// <summary>
		/// All three parameters are optional VARIANTs (UnmanagedType.Struct on object).
		/// LCIDConversion(3) makes the runtime insert the locale ID as zero-based argument 3, right
		/// after the three declared ones.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(277)]
        [System.Runtime.InteropServices.LCIDConversionAttribute(3)]
        void Close([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object SaveChanges, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Filename, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object RouteWorkbook);
		
		/// <summary>
		/// Get-only: the Names collection comes back as a COM interface pointer wrapped for managed
		/// use, and no setter exists.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(442)]
		Names Names {
			[System.Runtime.InteropServices.DispIdAttribute(442)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		/// <summary>
		/// Declares eleven parameters: ten optional VARIANTs and the typed AccessMode, which
		/// defaults to xlNoChange (1) when omitted. LCIDConversion(11) puts the locale ID at
		/// zero-based position 11, after all eleven.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(284)]
        [System.Runtime.InteropServices.LCIDConversionAttribute(11)]
        void SaveAs([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Filename, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object FileFormat, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Password, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object WriteResPassword, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object ReadOnlyRecommended, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object CreateBackup, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.DefaultParameterValueAttribute(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object ConflictResolution, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object AddToMru, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object TextCodepage, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object TextVisualLayout);
		
		/// <summary>
		/// Sheets and Worksheets both return the Sheets type but carry different DispIds, so they
		/// are separate members of the COM interface.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(485)]
		Sheets Sheets {
			[System.Runtime.InteropServices.DispIdAttribute(485)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		[System.Runtime.InteropServices.DispIdAttribute(494)]
		Sheets Worksheets {
			[System.Runtime.InteropServices.DispIdAttribute(494)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}

	[System.Runtime.InteropServices.GuidAttribute("000208D8-0000-0000-C000-000000000046")]
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4432)))]
	public interface _Worksheet {
		
		/// <summary>
		/// With no declared arguments, LCIDConversion(0) makes the locale ID the first and only
		/// argument of the unmanaged call.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(304)]
		[System.Runtime.InteropServices.LCIDConversionAttribute(0)]
		void Activate();
		
		/// <summary>
		/// Name is the only read-write property in these interfaces, and both accessors marshal the
		/// string as a BSTR.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(110)]
		string Name {
			[System.Runtime.InteropServices.DispIdAttribute(110)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			// The setter's value is In-only: the new name goes to the COM object and nothing is
			// copied back.
			[param: System.Runtime.InteropServices.InAttribute()]
			[param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
			[System.Runtime.InteropServices.DispIdAttribute(110)]
			set;
		}
		
		[System.Runtime.InteropServices.DispIdAttribute(1377)]
		Shapes Shapes {
			[System.Runtime.InteropServices.DispIdAttribute(1377)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		/// <summary>
		/// Cells takes no parameters, so any narrowing to one cell happens on the Range it returns.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(238)]
		Range Cells {
			[System.Runtime.InteropServices.DispIdAttribute(238)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		/// <summary>
		/// Destination and Link are optional VARIANTs. LCIDConversion(2) appends the locale ID
		/// after them at zero-based position 2.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(211)]
        [System.Runtime.InteropServices.LCIDConversionAttribute(2)]
        void Paste([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Destination, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Link);
        
        /// <summary>
        /// IndexerName("Range") gives this C# indexer the metadata name Range, so sheet[a, b] maps
        /// to the COM Range property. Cell1 must be passed, and Cell2 carries OptionalAttribute.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(197)]
        [System.Runtime.CompilerServices.IndexerName("Range")]
        Range this[[System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Cell1, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OptionalAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Cell2] {
            [System.Runtime.InteropServices.DispIdAttribute(197)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(412)]
        Range UsedRange {
            // The getter carries LCIDConversion(0), so the locale ID is the first argument of the
            // unmanaged get call.
            [System.Runtime.InteropServices.DispIdAttribute(412)]
			[System.Runtime.InteropServices.LCIDConversionAttribute(0)]
			[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
	
	/// <summary>
	/// The enumeration XlPasteSpecialOperation contains the following values: xlPasteSpecialOperationAdd, xlPasteSpecialOperationDivide, xlPasteSpecialOperationMultiply, xlPasteSpecialOperationNone, xlPasteSpecialOperationSubtract.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(256)))]
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlPasteSpecialOperation")]
	public enum XlPasteSpecialOperation {
		
		/// <summary>
		/// Values do not follow declaration order (Add 2, Subtract 3, Multiply 4, Divide 5, None
		/// -4142). Use the names or these exact numbers, never a position in the list.
		/// </summary>
		xlPasteSpecialOperationAdd = 2,
		
		xlPasteSpecialOperationDivide = 5,
		
		xlPasteSpecialOperationMultiply = 4,
		
		xlPasteSpecialOperationNone = -4142,
		
		xlPasteSpecialOperationSubtract = 3,
	}
	
	/// <summary>
	/// The enumeration XlPasteType contains the following values: xlPasteAll, xlPasteAllExceptBorders, xlPasteFormats, xlPasteFormulas, xlPasteComments, xlPasteValues.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(256)))]
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlPasteType")]
	public enum XlPasteType {
		
		/// <summary>
		/// The values mix negative numbers with 7 and carry no Flags attribute. Each one is a
		/// single choice matched by exact value, not a bit to combine.
		/// </summary>
		xlPasteAll = -4104,
		
		xlPasteAllExceptBorders = 7,
		
		xlPasteFormats = -4122,
		
		xlPasteFormulas = -4123,
		
		xlPasteComments = -4144,
		
		xlPasteValues = -4163,
	}
	
	/// <summary>
	/// The enumeration XlSaveAsAccessMode contains the following values: xlExclusive, xlNoChange, xlShared.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(256)))]
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlSaveAsAccessMode")]
	public enum XlSaveAsAccessMode {
		
		xlExclusive = 3,
		
		/// <summary>
		/// This is the value SaveAs sends for AccessMode when the caller omits that argument.
		/// </summary>
		xlNoChange = 1,
		
		xlShared = 2,
	}

	/// <summary>
	/// The enumeration XlWBATemplate contains the following values: xlWBATChart, xlWBATExcel4IntlMacroSheet, xlWBATExcel4MacroSheet, xlWBATWorksheet.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(256)))]
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlWBATemplate")]
	public enum XlWBATemplate {
		
		/// <summary>
		/// Type equivalence rests on the TypeIdentifier scope and identifier strings. They must
		/// stay as written for this enum to match the same type declared elsewhere.
		/// </summary>
		xlWBATChart = -4109,
		
		xlWBATExcel4IntlMacroSheet = 4,
		
		xlWBATExcel4MacroSheet = 3,
		
		xlWBATWorksheet = -4167,
	}
}
