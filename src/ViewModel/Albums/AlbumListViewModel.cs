/*
 * Pairs one album with its photos for a single view model.
 */
using DataMongo.Entities;
using System.Collections.Generic;

namespace MVCMongo.ViewModel.Albums
{
    public class AlbumListViewModel
    {
        public Album Album { get; set; }
        public IEnumerable<Photos> Photos { get; set; }
    }
}
