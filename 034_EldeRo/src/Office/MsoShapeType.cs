namespace Office {
	/// <summary>
	/// The enumeration MsoShapeType contains the following values: msoAutoShape, msoCallout, msoChart, msoComment, msoEmbeddedOLEObject, msoFormControl, msoFreeform, msoGroup, msoLine, msoLinkedOLEObject, msoLinkedPicture, msoMedia, msoOLEControlObject, msoPicture, msoPlaceholder, msoScriptAnchor, msoShapeTypeMixed, msoTable, msoTextBox, msoTextEffect.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibTypeAttribute(256)]
	[System.Runtime.InteropServices.TypeIdentifierAttribute("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Office.MsoShapeType")]
	public enum MsoShapeType {
		
		/// <summary>
		/// The values come from the type library; the mixed value is negative and the rest run from
		/// 1 upward, so a cast from the returned integer must keep these exact numbers.
		/// </summary>
		msoShapeTypeMixed = -2,
		
		msoAutoShape = 1,
		
		msoCallout = 2,
		
		msoChart = 3,
		
		msoComment = 4,
		
		msoFreeform = 5,
		
		msoGroup = 6,
		
		msoEmbeddedOLEObject = 7,
		
		msoFormControl = 8,
		
		msoLine = 9,
		
		msoLinkedOLEObject = 10,
		
		msoLinkedPicture = 11,
		
		msoOLEControlObject = 12,
		
		msoPicture = 13,
		
		msoPlaceholder = 14,
		
		msoTextEffect = 15,
		
		msoMedia = 16,
		
		msoTextBox = 17,
		
		msoScriptAnchor = 18,
		
		msoTable = 19,
	}
}
