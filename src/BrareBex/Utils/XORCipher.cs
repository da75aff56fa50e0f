/*
 * XORs each character of the text with the key character at the same position modulo the key
 * length, and encodes spaces as the word "space" after encrypting. Decrypt undoes that encoding
 * first and then applies the same XOR, because XOR with the same key restores the original.
 */
using System.Text;
using UnityEngine;

namespace BrareBex.Utils {
    public class XORCipher {
        public XORCipher() {

        }

        private static string ApplyXOR(string text, string key) {
            StringBuilder result = new StringBuilder();

            for (int c = 0; c < text.Length; c++) {
                // An empty key makes c % key.Length divide by zero and throw for any non-empty
                // text; an empty text gives an empty string.
                result.Append((char)((uint)text[c] ^ (uint)key[c % key.Length]));
            }

            return result.ToString();
        }

        private static string ApplyXOREx(string text, string key) {
            StringBuilder result = new StringBuilder();

            for (int c = 0; c < text.Length; c++) {
                char textCharacter = text[c];
                uint element1 = textCharacter;
                int keyIndex = c % key.Length;
                char keyCharacter = key[keyIndex];
                uint element2 = keyCharacter;
                uint elementXOR = element1 ^ element2;
                char resultCharacter = (char)elementXOR;
                result.Append(resultCharacter);
            }

            return result.ToString();
        }

        public static string Encrypt(string text, string key) {
            string tempString = ApplyXOR(text, key);
            string finalString = tempString.Replace(" ", "space");
            return finalString;
        }

        public static string Decrypt(string text, string key) {
            string preparedText = text.Replace("space", " ");

            return ApplyXOR(preparedText, key);
        }
    }
}
