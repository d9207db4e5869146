/// <summary>
/// Returns a copy of the string with every character XORed with m; applying it twice with the same
/// m restores the input.
/// </summary>
internal sealed class CharXorHelper {
    public static string XorString(string s, int m) {
        int length = s.Length;
        char[] array = s.ToCharArray();
        for (int i = length - 1; i >= 0; i--) {
            array[i] = (char) (array[i] ^ m);
        }
        return new string(array);
    }
}
