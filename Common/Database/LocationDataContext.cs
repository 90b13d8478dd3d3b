/*
 * Opens the isolated-storage location database via LINQ to SQL, creating it on first use.
 */
using System.Data.Linq;

namespace Common.Database
{
    public class LocationDataContext : DataContext
    {
        public Table<LocationData> LocationDataTbl;
        private LocationDataContext(string connection) : base(connection) { }
        private static string DBConnection = "isostore:/LocationDB.sdf";

        /// <summary>
        /// Each call builds a new context, and the private constructor makes this the only entry
        /// point.
        /// </summary>
        public static LocationDataContext GetDB()
        {
            LocationDataContext context = new LocationDataContext(DBConnection);
            if (!context.DatabaseExists())
            {
                context.CreateDatabase();
            }

            return context;
        }
    }
}
