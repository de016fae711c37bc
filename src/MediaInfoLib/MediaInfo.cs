/*
 * Declares the enumerations of the MediaInfoLib namespace: kinds of stream, kinds of information
 * to ask for, power-of-two values for file options and kinds of info option. The file holds no
 * logic.
 */
namespace MediaInfoLib
{
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Chapters,
        Image

    };

    public enum InfoKind
    {
        Name,
        Text,
        Measure,
        Options,
        NameText,
        MeasureText,
        Info,
        HowTo
    };

    public enum InfoFileOptions
    {
        FileOption_Nothing    = 0x00,
        FileOption_Recursive  = 0x01,
        FileOption_CloseAll   = 0x02,
        FileOption_Max        = 0x04
    }

    public enum InfoOptions
    {
        ShowInInform,
        Support,
        ShowInSupported,
        TypeOfValue
    }
}
