/*
 * Declares delegate types for void callbacks taking (int, string) or nothing.
 */
namespace KazuPittan {
    delegate void IntString2VoidDelegate(int i, string s);
    delegate void Void2VoidDelegate();
}
