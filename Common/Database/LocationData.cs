/*
 * Maps one stored location row for LINQ to SQL.
 */
using System;
using System.Data.Linq.Mapping;

namespace Common.Database
{
    [Table]
    public class LocationData 
    {
        /// <summary>
        /// Date is the key, so two rows cannot share a timestamp.
        /// </summary>
        [Column(IsPrimaryKey=true)]
        public DateTime Date { get; set; }        
        [Column]
        public double? Latitude { get; set; }        
        [Column]
        public double? Longitude { get; set; }        
        [Column]
        public string Description { get; set; }
    }
}
