namespace Seagull.Forms
{
    /// <summary>Characters a data-entry text control accepts.</summary>
    public enum AllowedCharacterTypes
    {
        All,
        NumericOnly,
        AlphaOnly,
        AlphaNumericOnly,
        HexadecimalOnly,
        CurrencyOnly,
        ISO646InvariantOnly,
        Custom,
        InputMask
    }

    public enum ButtonMode
    {
        None,
        PlusMinus,
        Horizontal,
        Vertical,
        Calculator
    }

    public enum SliderTickMark
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        BothSides
    }

    public enum SliderDisplayPosition
    {
        Above,
        Below,
        Left,
        Right
    }

    public enum SliderDisplayType
    {
        None,
        Text,
        NumberInput
    }

    /// <summary>When a document is saved after a print.</summary>
    public enum DocumentSaveConditions
    {
        Always,
        IfModified,
        IfSerialized
    }

    public enum OffsetTransformSourceType
    {
        None,
        Constant,
        DataSource
    }

    public enum DateTimeOffsetTransformUnit
    {
        Day,
        Week,
        Month,
        Year,
        Hour,
        Minute,
        Second
    }
}
