namespace DataMongo.Entities
{
    public class SearchParameter
    {
        public string AgeFrom { get; set; }
        public string AgeTo { get; set; }
        public string Gender { get; set; }
        public string CountryName { get; set; }
        public string CityName { get; set; }
    }
}
