/*
 * One view model holds parent and child feed comments; another holds two feed post lists, the
 * second named upcoming.
 */
using DataMongo.Entities;
using System.Collections.Generic;

namespace MVCMongo.ViewModel
{
    public class FeedCommentViewModel
    {
        public IEnumerable<FeedComment> ParentComments { get; set; }
        public IEnumerable<FeedComment> ChildComments { get; set; }
    }

    public class FeedListViewModel
    {
        public IEnumerable<FeedPost> FeedList { get; set; }
        public IEnumerable<FeedPost> UpComingFeedList{get;set;}
    }
}
