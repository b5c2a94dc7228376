// Does the host's part: sets the undo target, imports an OBJ cage, prints its counts, saves the cage
// beside the file and loads it back.
using System;
using System.IO;
using OblaLio.Modeler;

class Program
{
    static int Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "cube.obj");
        SubDivUndoable.Instance.ActiveTarget = 1;
        foreach (var body in SubDivBodyWrapper.LoadSubDivDataFromObj(path))
        {
            Console.WriteLine($"faces {body.Faces.Count}, edges {body.Edges.Count}, vertices {body.Vertices.Count}");
            string cage = Path.ChangeExtension(path, ".cage");
            ((SubDivBodyWrapper)body).SaveCageData(cage);
            var loaded = SubDivBodyWrapper.LoadSubDivData(cage);
            Console.WriteLine($"saved {cage} and loaded it back: faces {loaded.Faces.Count}, edges {loaded.Edges.Count}, vertices {loaded.Vertices.Count}");
        }
        return 0;
    }
}
