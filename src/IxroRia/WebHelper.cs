/*
 * Declares an empty public class holding no state, with only a do-nothing constructor.
 */
namespace IxroRia
{
    public class WebHelper
    {
        public WebHelper()
        {
        }
    }
}
