/*
 * Link submission models: one carries a URL with title, description, image, tag and category id;
 * the other only a URL.
 */
using System.ComponentModel.DataAnnotations;

namespace MVCMongo.ViewModel.Submit
{
    public class UrlInfoViewModel
    {
       
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageURl { get; set; }
        public string Tag { get; set; }
        public int CategoryId { get; set; }
        public string Url { get; set; }
    }
    public class Url_Info
    {
        /// <summary>
        /// Model validation fails on a null or empty Url and shows an asterisk as its message.
        /// </summary>
        [Required(ErrorMessage="*")]
        public string Url { get; set; }
        
    }
}
