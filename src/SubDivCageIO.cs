using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SubDivWrapper;

/// <summary>
/// Cage text reading and the small kernel queries the wrappers use. The text is a header line with
/// the counts, the vertices (x y z crease), the faces (n, n vertex ids, then the face label to the end
/// of the line) and the edges (v0 v1 crease, then the edge label).
/// </summary>
internal static unsafe class SubDivCageIO
{
    internal const string CageHeader = "SubDivCage";

    /// <summary>
    /// Reads a cage and fills faceLabels with one label per face and edgeLabels with one per edge
    /// (null for none). The reader is closed afterwards when close is true.
    /// </summary>
    internal static InternalBody ReadDataFromStream(StreamReader sr, bool close, List<string> faceLabels, List<string> edgeLabels)
    {
        try
        {
            var header = sr.ReadLine().Split(' ');
            if (header[0] != CageHeader)
                throw new InvalidDataException("not a cage: " + header[0]);
            int nv = int.Parse(header[1]), nf = int.Parse(header[2]), ne = int.Parse(header[3]);
            var xyz = new double[3 * nv];
            var creases = new float[nv];
            for (int i = 0; i < nv; i++)
            {
                var w = sr.ReadLine().Split(' ');
                for (int k = 0; k < 3; k++) xyz[3 * i + k] = double.Parse(w[k], CultureInfo.InvariantCulture);
                creases[i] = float.Parse(w[3], CultureInfo.InvariantCulture);
            }
            var sizes = new int[nf];
            var loops = new List<int>();
            for (int f = 0; f < nf; f++)
            {
                var line = sr.ReadLine();
                sizes[f] = int.Parse(line.Split(' ')[0]);
                var w = line.Split(' ', sizes[f] + 2);
                loops.AddRange(w.Skip(1).Take(sizes[f]).Select(int.Parse));
                faceLabels.Add(w.Length > sizes[f] + 1 ? w[sizes[f] + 1] : null);
            }
            var edges = new int[2 * ne];
            var edgeCreases = new float[ne];
            for (int e = 0; e < ne; e++)
            {
                var w = sr.ReadLine().Split(' ', 4);
                edges[2 * e] = int.Parse(w[0]);
                edges[2 * e + 1] = int.Parse(w[1]);
                edgeCreases[e] = float.Parse(w[2], CultureInfo.InvariantCulture);
                edgeLabels.Add(w.Length > 3 ? w[3] : null);
            }
            Subdivision* sd = Subdivision.Create(xyz, sizes, loops.ToArray(), edges);
            for (int i = 0; i < nv; i++) sd->SetVertexCreaseFactor(i, creases[i]);
            for (int e = 0; e < ne; e++) sd->SetEdgeCreaseFactor(e, edgeCreases[e]);
            return new InternalBody(SubDivBodyWrapperData.Create(sd));
        }
        finally
        {
            if (close) sr.Close();
        }
    }

    /// <summary>Writes a cage as text, with the labels the two functions give for faces and edges.</summary>
    internal static void WriteCage(TextWriter w, Subdivision* sd, Func<int, string> faceLabel, Func<int, string> edgeLabel)
    {
        var p = stackalloc double[3];
        w.WriteLine(string.Join(" ", CageHeader, sd->GetNumVertices(), sd->GetNumFaces(), sd->GetNumEdges()));
        for (int i = 0; i < sd->GetNumVertices(); i++)
        {
            sd->GetPosition(i, p);
            w.WriteLine(string.Join(" ", new[] { p[0], p[1], p[2], sd->GetVertexCreaseFactor(i) }.Select(x => x.ToString("R", CultureInfo.InvariantCulture))));
        }
        for (int f = 0; f < sd->GetNumFaces(); f++)
        {
            var loop = Enumerable.Range(0, sd->GetFaceSize(f)).Select(i => sd->GetFaceVertex(f, i).ToString());
            string label = faceLabel(f);
            w.WriteLine(sd->GetFaceSize(f) + " " + string.Join(" ", loop) + (label == null ? "" : " " + label));
        }
        for (int e = 0; e < sd->GetNumEdges(); e++)
        {
            string label = edgeLabel(e);
            w.WriteLine(sd->GetEdgeVertex(e, 0) + " " + sd->GetEdgeVertex(e, 1) + " " + sd->GetEdgeCreaseFactor(e).ToString("R", CultureInfo.InvariantCulture) + (label == null ? "" : " " + label));
        }
    }

    /// <summary>Number of faces.</summary>
    internal static int NumFaces(Subdivision* sd) { return sd->GetNumFaces(); }

    /// <summary>Number of edges.</summary>
    internal static int NumEdges(Subdivision* sd) { return sd->GetNumEdges(); }

    /// <summary>Number of vertices.</summary>
    internal static int NumVertices(Subdivision* sd) { return sd->GetNumVertices(); }

    /// <summary>Crease factor of an edge.</summary>
    internal static float EdgeCreaseFactor(Subdivision* sd, int edge) { return sd->GetEdgeCreaseFactor(edge); }
}
