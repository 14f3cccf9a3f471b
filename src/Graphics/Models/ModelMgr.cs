/*
 * Loads models by file name, choosing a loader by file extension and caching each result under its
 * name, so later calls return the same Model. Init must run first; it registers every IModelLoader
 * found, and for an extension claimed twice the first loader found keeps it.
 */
using SollaLin.Core;

using ObjectList = System.Collections.Generic.Dictionary<string, SollaLin.Graphics.Models.Model>;

namespace SollaLin.Graphics.Models
{
  public static class ModelMgr
  {
    public static void Init()
    {
      var implementations = Objects.FindImplementations<IModelLoader>();

      foreach (IModelLoader loader in implementations)
        foreach (string ext in loader.SupportedFormats)
          if (!m_Extensions.ContainsKey(ext))
            m_Extensions.Add(ext, loader);

      Log.Debug("ModelMgr: Associated {0} extensions.", m_Extensions.Count);
    }

    private static readonly System.Collections.Generic.Dictionary<string, IModelLoader> m_Extensions =
      new System.Collections.Generic.Dictionary<string, IModelLoader>();

    private static readonly ObjectList m_Models = new ObjectList();

    [Scripting.Script("model", "Retrieve Model", new string[] { "string filename", "returns Model" })]
    public static Model Load(string name)
    {
      try
      {
        if (m_Models.ContainsKey(name))
          return m_Models[name];
        // GetExtension keeps the leading dot, and the dictionary compares keys case-sensitively.
        string ext = System.IO.Path.GetExtension(name);
        if (!m_Extensions.ContainsKey(ext))
          throw new System.ArgumentException("Unsupported Fileformat", name);
        Model res;
        try
        {
          res = m_Extensions[ext].Load(name);
          m_Models.Add(name, res);
        }
        catch (OpenTK.Graphics.GraphicsContextException)
        {
          // A loader that needs a GL context is run again as a GL task, and BlockGL is called
          // before the cache is read.
          TaskMgr.AddTaskGL(delegate { m_Models.Add(name, m_Extensions[ext].Load(name)); });
          TaskMgr.BlockGL();
        }

        return m_Models[name];
      }
      catch (System.Exception ex)
      {
        // Every failure, including an unsupported extension, is logged and turned into a null
        // result.
        Log.Error(ex.ToString());
        return null;
      }
    }
  }
}
