/*
 * Holds three public numeric fields, with no behaviour or validation.
 */
namespace Plugin
{
    public class NumberClass
    {
        public int IntNumber;
        public float FloatNumber;
        public int NegativeNumber;
    } 
}
