// Stand-in for Unity's Vector Graphics SVGParser and scene types, written from what src/ calls: parses the
// SVG shapes (rect, circle, ellipse, line, polygon, polyline, path) and their solid fills into a scene whose
// shapes hold flattened outlines; groups (with transforms, inherited fill and simple CSS classes) become nodes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace Unity.VectorGraphics
{
    public enum ViewportOptions
    {
        DontPreserve,
        OnlyApplyRootViewBox,
        PreserveViewport
    }

    public class Scene
    {
        public SceneNode Root { get; set; }
    }

    // A group node has Children (Shapes null); a shape element's node has Shapes (Children null).
    public class SceneNode
    {
        public List<SceneNode> Children { get; set; }
        public List<Shape> Shapes { get; set; }
    }

    public interface IFill
    {
    }

    public class SolidFill : IFill
    {
        public Color Color { get; set; }
        /// <summary>
        /// The library's SolidFill exposes Opacity as a public property; here it is an internal
        /// field, and Color keeps alpha 1 whatever fill-opacity or opacity say.
        /// </summary>
        internal float Opacity = 1;
    }

    public class Shape
    {
        public IFill Fill { get; set; }
        /// <summary>
        /// Each contour here is a list of flattened points, with curves sampled into straight
        /// steps; the library's Shape holds Bézier contours instead, so circles and curved paths
        /// lose their exact shape.
        /// </summary>
        internal List<Vector2[]> Contours = new List<Vector2[]>();
    }

    public static class SVGParser
    {
        public struct SceneInfo
        {
            public Scene Scene { get; internal set; }
            public Rect SceneViewport { get; internal set; }
        }

        public static SceneInfo ImportSVG(TextReader textReader)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XElement svg;
            using (XmlReader reader = XmlReader.Create(textReader, settings))
                svg = XElement.Load(reader);
            var parser = new SvgReader(svg);
            float[] box = SvgReader.Numbers((string)svg.Attribute("viewBox"));
            Rect viewport = box.Length == 4
                ? new Rect(box[0], box[1], box[2], box[3])
                : new Rect(0, 0, SvgReader.Length((string)svg.Attribute("width")), SvgReader.Length((string)svg.Attribute("height")));
            var root = new SceneNode { Children = new List<SceneNode>() };
            parser.ReadChildren(svg, root, Affine.Identity, new Paint { fill = "black", fillOpacity = 1, opacity = 1 });
            return new SceneInfo { Scene = new Scene { Root = root }, SceneViewport = viewport };
        }
    }

    internal struct Paint
    {
        internal string fill;
        internal float fillOpacity, opacity;
    }

    internal struct Affine
    {
        internal float a, b, c, d, e, f;

        internal static readonly Affine Identity = new Affine { a = 1, d = 1 };

        internal Vector2 Apply(Vector2 p)
        {
            return new Vector2(a * p.x + c * p.y + e, b * p.x + d * p.y + f);
        }

        // This transform applied after m.
        internal Affine Then(Affine m)
        {
            return new Affine
            {
                a = m.a * a + m.b * c, b = m.a * b + m.b * d,
                c = m.c * a + m.d * c, d = m.c * b + m.d * d,
                e = m.e * a + m.f * c + e, f = m.e * b + m.f * d + f
            };
        }
    }

    internal sealed class SvgReader
    {
        /// <summary>
        /// Elements of these kinds are dropped here, along with all their children; the library's
        /// parser imports gradients and resolves use references, so such fills and reused shapes
        /// are missing from this scene.
        /// </summary>
        static readonly HashSet<string> skipped = new HashSet<string> { "defs", "style", "title", "desc", "metadata", "clipPath", "mask",
            "symbol", "linearGradient", "radialGradient", "pattern", "use", "image", "text", "filter", "marker" };
        static readonly Dictionary<string, string> named = new Dictionary<string, string>
        {
            ["black"] = "#000000", ["white"] = "#ffffff", ["red"] = "#ff0000", ["lime"] = "#00ff00", ["green"] = "#008000",
            ["blue"] = "#0000ff", ["yellow"] = "#ffff00", ["cyan"] = "#00ffff", ["aqua"] = "#00ffff", ["magenta"] = "#ff00ff",
            ["fuchsia"] = "#ff00ff", ["gray"] = "#808080", ["grey"] = "#808080", ["silver"] = "#c0c0c0", ["maroon"] = "#800000",
            ["olive"] = "#808000", ["navy"] = "#000080", ["purple"] = "#800080", ["teal"] = "#008080", ["orange"] = "#ffa500",
            ["pink"] = "#ffc0cb", ["brown"] = "#a52a2a", ["currentColor"] = "#000000"
        };
        const int CurveSteps = 16;

        readonly Dictionary<string, string> classRules = new Dictionary<string, string>();

        internal SvgReader(XElement svg)
        {
            foreach (XElement style in svg.Descendants().Where(e => e.Name.LocalName == "style"))
                foreach (Match rule in Regex.Matches(style.Value, @"([^{}]+)\{([^}]*)\}"))
                    foreach (string selector in rule.Groups[1].Value.Split(','))
                        if (selector.Trim().StartsWith("."))
                        {
                            string name = selector.Trim().Substring(1);
                            classRules[name] = (classRules.TryGetValue(name, out string before) ? before + ";" : "") + rule.Groups[2].Value;
                        }
        }

        internal void ReadChildren(XElement parent, SceneNode node, Affine transform, Paint paint)
        {
            foreach (XElement el in parent.Elements())
            {
                string kind = el.Name.LocalName;
                if (skipped.Contains(kind) || Prop(el, "display") == "none")
                    continue;
                Affine local = transform.Then(Transform((string)el.Attribute("transform")));
                Paint inner = paint;
                inner.fill = Prop(el, "fill") ?? paint.fill;
                inner.fillOpacity = Number(Prop(el, "fill-opacity"), paint.fillOpacity);
                inner.opacity = paint.opacity * Number(Prop(el, "opacity"), 1);
                if (kind == "g" || kind == "a" || kind == "svg" || kind == "switch")
                {
                    var group = new SceneNode { Children = new List<SceneNode>() };
                    node.Children.Add(group);
                    ReadChildren(el, group, local, inner);
                    continue;
                }
                List<List<Vector2>> outlines = Outlines(el, kind);
                if (outlines == null)
                    continue;
                // Strokes are never read here, so a line, which can only be drawn by a stroke,
                // ends up with no fill and nothing else; the library turns stroke attributes into
                // path properties on each shape.
                var shape = new Shape { Fill = kind == "line" ? null : Fill(inner) };
                foreach (List<Vector2> outline in outlines.Where(o => o.Count >= 2))
                    shape.Contours.Add(outline.Select(local.Apply).ToArray());
                node.Children.Add(new SceneNode { Shapes = new List<Shape> { shape } });
            }
        }

        static List<List<Vector2>> Outlines(XElement el, string kind)
        {
            float A(string name) => Length((string)el.Attribute(name));
            switch (kind)
            {
                case "rect":
                    float x = A("x"), y = A("y"), w = A("width"), h = A("height");
                    return new List<List<Vector2>> { new List<Vector2> { new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h) } };
                case "circle":
                    return new List<List<Vector2>> { Ellipse(A("cx"), A("cy"), A("r"), A("r")) };
                case "ellipse":
                    return new List<List<Vector2>> { Ellipse(A("cx"), A("cy"), A("rx"), A("ry")) };
                case "line":
                    return new List<List<Vector2>> { new List<Vector2> { new Vector2(A("x1"), A("y1")), new Vector2(A("x2"), A("y2")) } };
                case "polygon":
                case "polyline":
                    float[] n = Numbers((string)el.Attribute("points"));
                    return new List<List<Vector2>> { Enumerable.Range(0, n.Length / 2).Select(i => new Vector2(n[2 * i], n[2 * i + 1])).ToList() };
                case "path":
                    return new PathReader((string)el.Attribute("d") ?? "").Read();
            }
            return null;
        }

        static List<Vector2> Ellipse(float cx, float cy, float rx, float ry)
        {
            var points = new List<Vector2>();
            for (int i = 0; i < 4 * CurveSteps; i++)
            {
                double t = 2 * Math.PI * i / (4 * CurveSteps);
                points.Add(new Vector2(cx + rx * (float)Math.Cos(t), cy + ry * (float)Math.Sin(t)));
            }
            return points;
        }

        static IFill Fill(Paint paint)
        {
            string fill = paint.fill.Trim();
            // Any url() fill, such as a gradient or pattern reference, gives no fill here; the
            // library builds a gradient fill for gradient references.
            if (fill == "none" || fill == "transparent" || fill.StartsWith("url("))
                return null;
            return new SolidFill { Color = ParseColor(fill), Opacity = paint.fillOpacity * paint.opacity };
        }

        internal static Color ParseColor(string text)
        {
            if (named.TryGetValue(text, out string hex))
                text = hex;
            if (text.StartsWith("#"))
            {
                string h = text.Substring(1);
                if (h.Length == 3)
                    h = string.Concat(h.Select(ch => new string(ch, 2)));
                if (h.Length >= 6 && int.TryParse(h.Substring(0, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int v))
                    return new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f, 1);
            }
            else if (text.StartsWith("rgb"))
            {
                string[] parts = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
                float Channel(int i) => parts[i].Trim().EndsWith("%") ? Number(parts[i].Trim().TrimEnd('%'), 0) / 100f : Mathf.Round(Number(parts[i], 0)) / 255f;
                if (parts.Length >= 3)
                    return new Color(Channel(0), Channel(1), Channel(2), 1);
            }
            // Colours this reader cannot parse, such as names outside its short list or values in
            // other notations, become black here; the library knows the full list of SVG colour
            // names.
            return Color.black;
        }

        // The style attribute wins over a class rule, which wins over the presentation attribute.
        string Prop(XElement el, string name)
        {
            string value = Declaration((string)el.Attribute("style"), name);
            if (value != null)
                return value;
            foreach (string cls in ((string)el.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                if (classRules.TryGetValue(cls, out string rule) && (value = Declaration(rule, name)) != null)
                    return value;
            return ((string)el.Attribute(name))?.Trim();
        }

        static string Declaration(string declarations, string name)
        {
            if (declarations == null)
                return null;
            string found = null;
            foreach (string declaration in declarations.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon > 0 && declaration.Substring(0, colon).Trim() == name)
                    found = declaration.Substring(colon + 1).Trim();
            }
            return found;
        }

        static Affine Transform(string text)
        {
            Affine result = Affine.Identity;
            if (string.IsNullOrEmpty(text))
                return result;
            foreach (Match m in Regex.Matches(text, @"([a-zA-Z]+)\s*\(([^)]*)\)"))
            {
                float[] v = Numbers(m.Groups[2].Value);
                float V(int i, float fallback) => i < v.Length ? v[i] : fallback;
                Affine t = Affine.Identity;
                double angle = V(0, 0) * Math.PI / 180;
                switch (m.Groups[1].Value)
                {
                    case "matrix":
                        if (v.Length == 6)
                            t = new Affine { a = v[0], b = v[1], c = v[2], d = v[3], e = v[4], f = v[5] };
                        break;
                    case "translate":
                        t.e = V(0, 0);
                        t.f = V(1, 0);
                        break;
                    case "scale":
                        t.a = V(0, 1);
                        t.d = V(1, t.a);
                        break;
                    case "rotate":
                        var r = new Affine { a = (float)Math.Cos(angle), b = (float)Math.Sin(angle), c = -(float)Math.Sin(angle), d = (float)Math.Cos(angle) };
                        float cx = V(1, 0), cy = V(2, 0);
                        t = new Affine { a = 1, d = 1, e = cx, f = cy }.Then(r).Then(new Affine { a = 1, d = 1, e = -cx, f = -cy });
                        break;
                    case "skewX":
                        t.c = (float)Math.Tan(angle);
                        break;
                    case "skewY":
                        t.b = (float)Math.Tan(angle);
                        break;
                }
                result = result.Then(t);
            }
            return result;
        }

        internal static float[] Numbers(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new float[0];
            return Regex.Matches(text, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
        }

        // A length's leading number (units such as px are dropped).
        internal static float Length(string text)
        {
            float[] n = Numbers(text);
            return n.Length > 0 ? n[0] : 0;
        }

        static float Number(string text, float fallback)
        {
            float[] n = Numbers(text);
            return n.Length > 0 ? n[0] : fallback;
        }
    }

    // Reads path data (M L H V C S Q T A Z, absolute and relative) into flattened outlines.
    internal sealed class PathReader
    {
        const int Steps = 16;
        readonly string s;
        int i;
        readonly List<List<Vector2>> outlines = new List<List<Vector2>>();
        List<Vector2> current;
        Vector2 p, start, lastControl;

        internal PathReader(string d)
        {
            s = d;
        }

        internal List<List<Vector2>> Read()
        {
            char cmd = ' ', previous = ' ';
            while (true)
            {
                Skip();
                if (i >= s.Length)
                    break;
                int before = i;
                if (char.IsLetter(s[i]))
                    cmd = s[i++];
                else if (cmd == ' ' || char.ToUpper(cmd) == 'Z')
                    break;
                bool rel = char.IsLower(cmd);
                char up = char.ToUpper(cmd);
                Vector2 origin = rel ? p : Vector2.zero;
                switch (up)
                {
                    case 'M':
                        p = Point(origin);
                        start = p;
                        current = new List<Vector2> { p };
                        outlines.Add(current);
                        cmd = rel ? 'l' : 'L';
                        break;
                    case 'L':
                        LineTo(Point(origin));
                        break;
                    case 'H':
                        LineTo(new Vector2(Num() + origin.x, p.y));
                        break;
                    case 'V':
                        LineTo(new Vector2(p.x, Num() + origin.y));
                        break;
                    case 'C':
                    case 'S':
                    {
                        Vector2 c1 = up == 'C' ? Point(origin) : previous == 'C' || previous == 'S' ? 2 * p - lastControl : p;
                        Vector2 c2 = Point(origin), end = Point(origin);
                        Curve(p, c1, c2, end);
                        lastControl = c2;
                        break;
                    }
                    case 'Q':
                    case 'T':
                    {
                        Vector2 c = up == 'Q' ? Point(origin) : previous == 'Q' || previous == 'T' ? 2 * p - lastControl : p;
                        Vector2 end = Point(origin);
                        Curve(p, p + 2f / 3 * (c - p), end + 2f / 3 * (c - end), end);
                        lastControl = c;
                        break;
                    }
                    case 'A':
                    {
                        float rx = Num(), ry = Num(), angle = Num();
                        bool large = Flag(), sweep = Flag();
                        Arc(rx, ry, angle, large, sweep, Point(origin));
                        break;
                    }
                    case 'Z':
                        p = start;
                        current = null;
                        break;
                }
                previous = up;
                if (i == before)
                    break;
            }
            return outlines;
        }

        void LineTo(Vector2 q)
        {
            if (current == null)
            {
                current = new List<Vector2> { p };
                outlines.Add(current);
            }
            current.Add(q);
            p = q;
        }

        void Curve(Vector2 p0, Vector2 c1, Vector2 c2, Vector2 p3)
        {
            for (int k = 1; k <= Steps; k++)
            {
                float t = k / (float)Steps, u = 1 - t;
                LineTo(u * u * u * p0 + 3 * u * u * t * c1 + 3 * u * t * t * c2 + t * t * t * p3);
            }
        }

        // Endpoint arc to centre form (SVG implementation notes), then sampled.
        void Arc(float rx, float ry, float angle, bool large, bool sweep, Vector2 end)
        {
            Vector2 p0 = p;
            if (rx == 0 || ry == 0 || p0 == end)
            {
                LineTo(end);
                return;
            }
            double phi = angle * Math.PI / 180, cos = Math.Cos(phi), sin = Math.Sin(phi);
            double rX = Math.Abs(rx), rY = Math.Abs(ry);
            double dx = (p0.x - end.x) / 2.0, dy = (p0.y - end.y) / 2.0;
            double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
            double lambda = x1 * x1 / (rX * rX) + y1 * y1 / (rY * rY);
            if (lambda > 1)
            {
                rX *= Math.Sqrt(lambda);
                rY *= Math.Sqrt(lambda);
            }
            double num = rX * rX * rY * rY - rX * rX * y1 * y1 - rY * rY * x1 * x1, den = rX * rX * y1 * y1 + rY * rY * x1 * x1;
            double coef = Math.Sqrt(Math.Max(0, num / den)) * (large == sweep ? -1 : 1);
            double cxp = coef * rX * y1 / rY, cyp = -coef * rY * x1 / rX;
            double cx = cos * cxp - sin * cyp + (p0.x + end.x) / 2.0, cy = sin * cxp + cos * cyp + (p0.y + end.y) / 2.0;
            double t1 = Math.Atan2((y1 - cyp) / rY, (x1 - cxp) / rX), t2 = Math.Atan2((-y1 - cyp) / rY, (-x1 - cxp) / rX);
            double dt = t2 - t1;
            if (sweep && dt < 0)
                dt += 2 * Math.PI;
            else if (!sweep && dt > 0)
                dt -= 2 * Math.PI;
            for (int k = 1; k < Steps; k++)
            {
                double t = t1 + dt * k / Steps;
                LineTo(new Vector2((float)(cx + rX * Math.Cos(t) * cos - rY * Math.Sin(t) * sin), (float)(cy + rX * Math.Cos(t) * sin + rY * Math.Sin(t) * cos)));
            }
            LineTo(end);
        }

        Vector2 Point(Vector2 origin)
        {
            float x = Num();
            return new Vector2(x, Num()) + origin;
        }

        void Skip()
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ','))
                i++;
        }

        bool Flag()
        {
            Skip();
            return i < s.Length && s[i++] == '1';
        }

        float Num()
        {
            Skip();
            int from = i;
            if (i < s.Length && (s[i] == '-' || s[i] == '+'))
                i++;
            while (i < s.Length && char.IsDigit(s[i]))
                i++;
            if (i < s.Length && s[i] == '.')
                for (i++; i < s.Length && char.IsDigit(s[i]); i++)
                {
                }
            if (i + 1 < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                for (i += 2; i < s.Length && char.IsDigit(s[i]); i++)
                {
                }
            return float.TryParse(s.Substring(from, i - from), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0;
        }
    }
}
