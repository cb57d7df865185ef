// Part of the portal stand-in: reads multipart/form-data uploads.
using System.Collections.Generic;
using System.Text;

namespace PortalStandIn {
    public class FilePart {
        public string Field;
        public string FileName;
        public byte[] Content;
    }

    public static class Multipart {
        public static List<FilePart> Parse(string contentType, byte[] body) {
            List<FilePart> parts = new List<FilePart>();
            int b = contentType.IndexOf("boundary=");
            if (b < 0) {
                return parts;
            }
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            int pos = IndexOf(body, boundary, 0);
            while (pos >= 0) {
                int headStart = pos + boundary.Length + 2;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headStart);
                int next = IndexOf(body, boundary, headStart);
                if (headEnd < 0 || next < 0) {
                    break;
                }
                string head = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                int length = next - 2 - (headEnd + 4);
                byte[] content = new byte[length];
                System.Array.Copy(body, headEnd + 4, content, 0, length);
                parts.Add(new FilePart { Field = Value(head, "name"), FileName = Value(head, "filename"), Content = content });
                pos = next;
            }
            return parts;
        }

        private static string Value(string head, string name) {
            int i = head.IndexOf(" " + name + "=\"");
            if (i < 0) {
                return null;
            }
            i += name.Length + 3;
            return head.Substring(i, head.IndexOf('"', i) - i);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from) {
            for (int i = from; i <= data.Length - pattern.Length; i++) {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) {
                    j++;
                }
                if (j == pattern.Length) {
                    return i;
                }
            }
            return -1;
        }
    }
}
