// Stand-in for the ERP backend: the PDFs it exports and serves (reports, orders, documents),
// written by hand.
using System.Text;

namespace GeosServer
{
    // A one-page PDF of text lines (Helvetica), the plainest form a PDF viewer opens.
    public static class Pdf
    {
        public static byte[] Build(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (var line in lines)
                text.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            text.Append("ET");
            var content = Encoding.Latin1.GetBytes(text.ToString());
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            using var pdf = new MemoryStream();
            void Write(string s) => pdf.Write(Encoding.Latin1.GetBytes(s));
            Write("%PDF-1.4\n");
            var offsets = new List<long>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Position);
                Write((i + 1) + " 0 obj\n");
                if (objects[i] == null)
                {
                    Write("<< /Length " + content.Length + " >>\nstream\n");
                    pdf.Write(content);
                    Write("\nendstream");
                }
                else
                {
                    Write(objects[i]);
                }
                Write("\nendobj\n");
            }
            var xref = pdf.Position;
            Write("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                Write(offset.ToString("0000000000") + " 00000 n \n");
            Write("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        static string Escape(string line) =>
            new string((line ?? "").Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
