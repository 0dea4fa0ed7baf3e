namespace Mivoza.Pdf.Standards
{
    ///<summary>
    /// Specifies supported PDF/A standards.
    ///</summary>
    public enum PdfAFormat
    {
    ///<summary>
    /// PDF/A-1b standard as described in ISO 19005-1.
    ///</summary>
        PdfA1b = 0,

    ///<summary>
    /// PDF/A-2a standard as described in ISO 19005-2.
    ///</summary>
        PdfA2a = 1,

    ///<summary>
    /// PDF/A-2b standard as described in ISO 19005-2.
    ///</summary>
        PdfA2b = 2,

    ///<summary>
    /// PDF/A-2u standard as described in ISO 19005-2.
    ///</summary>
        PdfA2u = 3,

    ///<summary>
    /// PDF/A-3a standard as described in ISO 19005-3.
    ///</summary>
        PdfA3a = 4,

    ///<summary>
    /// PDF/A-3b standard as described in ISO 19005-3.
    ///</summary>
        PdfA3b = 5,

    ///<summary>
    /// PDF/A-3u standard as described in ISO 19005-3.
    ///</summary>
        PdfA3u = 6
    }

    ///<summary>
    /// PDF/A standard error which occurs if document is not compatible with selected standard.
    ///</summary>
    public enum PdfAError
    {
    ///<summary>
    /// PDF/A standard error which occurs if document is not compatible with selected standard.
    ///</summary>
        InvalidPdfADocument = 0,

    ///<summary>
    /// Attachments are not allowed in PDF/A document.
    ///</summary>
        DocumentAttachmentsAreNotAllowed = 1,

    ///<summary>
    /// Optional content is not allowed in PDF/A document.
    ///</summary>
        OptionalContentIsNotAllowed = 2,

    ///<summary>
    /// Additional actions defined in document catalog dictionary are not allowed in PDF/A document.
    ///</summary>
        DocumentAdditionalActionsAreNotAllowed = 3,

    ///<summary>
    /// Invalid document open action type in PDF/A document.
    ///</summary>
        DocumentOpenActionTypeIsNotAllowed = 4,

    ///<summary>
    /// Document metadata is missing in PDF/A document.
    ///</summary>
        DocumentMetadataIsMissing = 5,

    ///<summary>
    /// Document NeedAppearance (NA) key is not allowed in PDF/A document.
    ///</summary>
        DocumentAcroFormNeedAppearancesKeyIsNotAllowed = 6,

    ///<summary>
    /// Widget actions are not allowed in PDF/A document.
    ///</summary>
        FieldWidgetActionIsNotAllowed = 7,

    ///<summary>
    /// Additional actions defined in widget annotation dictionary are not allowed in PDF/A document.
    ///</summary>
        FieldWidgetAdditionalActionsAreNotAllowed = 8,

    ///<summary>
    /// Appearance state (RS) for radio button fields requres AP/N streams containing state names as keys.
    ///</summary>
        FieldWidgetAppearanceIsMissing = 9,

    ///<summary>
    /// Additional actions defined in form field dictionary are not allowed in PDF/A document.
    ///</summary>
        FieldAdditionalActionsAreNotAllowed = 10,

    ///<summary>
    /// Annotation type is not allowed in PDF/A document.
    ///</summary>
        AnnotationTypeIsNotAllowed = 11,

    ///<summary>
    /// Additional actions defined in annotation dictionary are not allowed in PDF/A document.
    ///</summary>
        AnnotationAdditionalActionsAreNotAllowed = 12,

    ///<summary>
    /// Opacity (CA) is not allowed in PDF/A document.
    ///</summary>
        AnnotationOpacityIsNotAllowed = 13,

    ///<summary>
    /// F key is missing in PDF/A annotation.
    ///</summary>
        AnnotationFKeyIsMissing = 14,

    ///<summary>
    /// Annotation is not visible in PDF/A document.
    ///</summary>
        AnnotationIsNotVisible = 15,

    ///<summary>
    /// Annotation is hidden in PDF/A document.
    ///</summary>
        AnnotationIsHidden = 16,

    ///<summary>
    /// Annotation is not printable in PDF/A document.
    ///</summary>
        AnnotationIsNotPrintable = 17,

    ///<summary>
    /// Zoom is not allowed for PDF/A text annotation.
    ///</summary>
        TextAnnotationCanBeZoomed = 18,

    ///<summary>
    /// Rotation is not allowed for PDF/A text annotation.
    ///</summary>
        TextAnnotationCanBeRotated = 19,

    ///<summary>
    /// Annotation color (C) must be RGB or grayscale in PDF/A document.
    ///</summary>
        AnnotationColorIsNotRgb = 20,

    ///<summary>
    /// Annotation interior color (IC) must be RGB or grayscale in PDF/A document.
    ///</summary>
        AnnotationInteriorColorIsNotRgb = 21,

    ///<summary>
    /// Annotation normal appearance stream is missing in PDF/A document.
    ///</summary>
        AnnotationNormalAppearanceIsMissing = 22,

    ///<summary>
    /// Annotation additional appearance streams are not allowed in PDF/A document.
    ///</summary>
        AnnotationAppearancesAreNotAllowed = 23,

    ///<summary>
    /// Annotation appearance stream is invalid in PDF/A document.
    ///</summary>
        AnnotationAppearanceIsInvalid = 24,

    ///<summary>
    /// Annotation action type is not allowed in PDF/A document.
    ///</summary>
        AnnotationActionTypeIsNotAllowed = 25,

    ///<summary>
    /// XObject image soft mask (SMask) is not allowed in PDF/A document.
    ///</summary>
        XObjectSoftMaskIsNotAllowed = 26,

    ///<summary>
    /// XObject transparency group is not allowed in PDF/A document.
    ///</summary>
        XObjectTransparencyGroupIsNotAllowed = 27,

    ///<summary>
    /// Extended graphic state (ExtGState) soft mask (SMask) is not allowed in PDF/A document.
    ///</summary>
        ExtendedGraphicStateSoftMaskIsNotAllowed = 28,

    ///<summary>
    /// Extended graphic state (ExtGState) blend mode is not allowed in PDF/A document.
    ///</summary>
        ExtendedGraphicStateBlendModeIsNotAllowed = 29,

    ///<summary>
    /// Extended graphic state (ExtGState) constant alpha is not allowed in PDF/A document.
    ///</summary>
        ExtendedGraphicStateAlphaChannelIsNotAllowed = 30,

    ///<summary>
    /// Extended graphic state (ExtGState) transfer function (TR) is not allowed in PDF/A document.
    ///</summary>
        ExtendedGraphicStateTRKeyIsNotAllowed = 31,

    ///<summary>
    /// Extended graphic state (ExtGState) transfer function (TR2) is not allowed in PDF/A document.
    ///</summary>
        ExtendedGraphicStateTR2KeyIsNotAllowed = 32,

    ///<summary>
    /// Extended graphic state (ExtGState) rendering intent is not allowed in PDF/A document.
    ///</summary>
        ExtendedGraphicStateRenderingIntentIsNotAllowed = 33,

    ///<summary>
    /// XObject image alternates key (Alternates) is not allowed in PDF/A document.
    ///</summary>
        ImageAlternatesKeyIsNotAllowed = 34,

    ///<summary>
    /// XObject image OPI key is not allowed in PDF/A document.
    ///</summary>
        ImageOPIKeyIsNotAllowed = 35,

    ///<summary>
    /// XObject image interpolate key is not allowed in PDF/A document.
    ///</summary>
        ImageInterpolateKeyIsNotAllowed = 36,

    ///<summary>
    /// XObject image rendering intent is not allowed in PDF/A document.
    ///</summary>
        ImageRenderingIntentIsNotAllowed = 37,

    ///<summary>
    /// XObject OPI key is not allowed in PDF/A document.
    ///</summary>
        XObjectOPIKeyIsNotAllowed = 38,

    ///<summary>
    /// XObject subtype2 key is not allowed in PDF/A document.
    ///</summary>
        XObjectSubtype2KeyIsNotAllowed = 39,

    ///<summary>
    /// XObject PostScript data key (PS) is not allowed in PDF/A document.
    ///</summary>
        XObjectPSKeyIsNotAllowed = 40,

    ///<summary>
    /// XObject reference key (Ref) is not allowed in PDF/A document.
    ///</summary>
        XObjectRefKeyIsNotAllowed = 41,

    ///<summary>
    /// XObject PostScript form is not allowed in PDF/A document.
    ///</summary>
        PostScriptFormXObjectIsNotAllowed = 42,

    ///<summary>
    /// Standard PDF font is not allowed in PDF/A document (font must be embedded).
    ///</summary>
        StandardPdfFontIsNotAllowed = 43,

    ///<summary>
    /// Type1 font is not embedded in PDF/A document.
    ///</summary>
        Type1FontIsNotEmbedded = 44,

    ///<summary>
    /// TrueType font is not embedded in PDF/A document.
    ///</summary>
        TrueTypeFontIsNotEmbedded = 45,

    ///<summary>
    /// Type0 font is not embeded in PDF/A document.
    ///</summary>
        Type0FontIsNotEmbedded = 46,

    ///<summary>
    /// Mixing device independed color with device dependent color is not allowed in PDF/A document.
    ///</summary>
        RgbCmykMixIsNotAllowed = 47,

    ///<summary>
    /// RGB output profile in PDF/A document does not match device independed RGB color usage.
    ///</summary>
        RgbOutputProfileDoesNotMatchDocumentContent = 48,

    ///<summary>
    /// CMYK output profile in PDF/A document does not match device independed CMYK color usage.
    ///</summary>
        CmykOutputProfileDoesNotMatchDocumentContent = 49
    }

    ///<summary>
    /// Specifies supported PDF/UA standards.
    ///</summary>
    public enum PdfUAFormat
    {
    ///<summary>
    /// PDF/UA-1 standard as described in ISO 14289-1.
    ///</summary>
        PdfUA1 = 0
    }
}
