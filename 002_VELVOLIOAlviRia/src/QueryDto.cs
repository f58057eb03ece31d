/*
 * Simple pair holders: a value with its display text, and a string key with a value.
 */
namespace VELVOLIO.AlviRia
{
    public class TextValueDto
    {
        public object Value { get; set; }

        public string Text { get; set; }
    }
    public class KeyValueDto
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }
}
