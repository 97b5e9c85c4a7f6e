using System;
using System.Collections.Generic;

namespace Prisalix.Services.Rest;

public class ChunkItem<T>
{
    /// <summary>
    /// The list in pieces of at most size items, in order; an empty list gives no pieces.
    /// </summary>
    public List<List<T>> Chunk(List<T> list, int size)
    {
        var chunks = new List<List<T>>();
        for (var start = 0; start < list.Count; start += size)
        {
            chunks.Add(list.GetRange(start, Math.Min(size, list.Count - start)));
        }

        return chunks;
    }
}
