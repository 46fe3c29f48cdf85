using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A sorted list of Layers
/// </summary>
public class LayerList
{
    public Layer layerBackground;
    public Layer layerGame;
    public Layer layerForeground;
    public Layer layerUI;

    /// <summary>
    /// Return the layer list of the current level
    /// </summary>
    public static LayerList current
    {
        // Throws if no level is current.
        get { return Level.current.layers; }
    }

    private List<Layer> _layers = new List<Layer>();
    private bool _isDirty;

    /// <summary>
    /// Return the layers as a List. This will organize the list if it's currently "dirty".
    /// </summary>
    public List<Layer> layers
    {
        get
        {
            // Sorting is deferred until the list is read, so several depth changes cost one sort.
            if (_isDirty)
            {
                // OrderBy is a stable sort, so layers with equal depth keep their insertion order.
                _layers = _layers.OrderBy(x => x.depth).ToList();
                _isDirty = false;
            }
            return _layers;
        }
    }

    public LayerList(Level pLevel)
    {
        _level = pLevel;
    }

    private Level _level;
    public Level level
    {
        get { return _level; }
    }

    public void System_MakeDirty()
    {
        _isDirty = true;
    }

    /// <summary>
    /// Adds the given layer to the layer list
    /// </summary>
    /// <param name="pLayer">Layer to add</param>
    public void Add(Layer pLayer)
    {
        bool added = false;
        // Inserts before the first deeper layer; equal depths go after the existing ones, e.g.
        // adding depth 2 to [1, 2, 3] gives [1, 2, new, 3].
        for (int i = 0; i < _layers.Count; i++)
        {
            if (pLayer.depth < _layers[i].depth)
            {
                _layers.Insert(i, pLayer);
                added = true;
                break;
            }
        }
        if (!added)
            _layers.Add(pLayer);

        _isDirty = true;
    }

    /// <summary>
    /// Removes the given layer from the layer list
    /// </summary>
    /// <param name="pLayer">Layer to remove</param>
    public void Remove(Layer pLayer)
    {
        _layers.Remove(pLayer);
        _isDirty = true;
    }
}
