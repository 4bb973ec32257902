/*
 * Declares an empty class Null in the Telsalin namespace.
 */
namespace Telsalin {
    public class Null
    {}
}
