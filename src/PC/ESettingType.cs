/*
 * Lists the setting control kinds, numbered from one so zero matches neither.
 */
namespace PC
{
    public enum ESettingType
    {
        Slider = 1,
        Checkbox = 2
    }
}
