using System.Collections.Generic;

namespace SollaLin.Graphics.QuadTree
{
/// <summary>
/// Groups objects into lists by a key taken from each object, e.g. material, so each group can be
/// drawn together.
/// </summary>
public class RenderLists<K,T>
{
	public delegate K GetKey( T data );
	
	private readonly GetKey m_Sorter;
	private readonly Dictionary<K, List<T>> m_Lists = new Dictionary<K,List<T>>( 255 );
	
	public RenderLists( GetKey sorting )
	{
		m_Sorter = sorting;
	}
	
	/// <summary>
	/// Clears the rendering lists
	/// </summary>
	public void ClearLists()
	{
		// Lists are emptied but kept, so keys stay enumerable and their capacity is reused next
		// frame.
		foreach( List<T> objs in m_Lists.Values )
			objs.Clear();
	}
	
	public void Add( T elem )
	{
		K mat = m_Sorter( elem );
		if( !m_Lists.ContainsKey( mat ) )
			m_Lists.Add( mat, new List<T>( 255 ) );
		
		m_Lists[mat].Add( elem );
	}
	
	/// <summary>
	/// returns an enumerator for the dictionary
	/// </summary>
	public IEnumerator<K> GetEnumerator()
	{
		return m_Lists.Keys.GetEnumerator();
	}
	
	/// <summary>
	/// Returns the list of objs to render
	/// </summary>
	public List<T> GetObjects( K key )
	{
		// Throws KeyNotFoundException for a key never added.
		return m_Lists[key];
	}
}

}
