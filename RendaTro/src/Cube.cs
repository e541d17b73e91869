using System.Collections.Generic;
using ESObjects;

namespace RendaTro
{
    /// <summary>
    /// temporary cube info that we build while we are working on migration.
    /// because it's temporary, we don't need to keep track (observe) changes - if there were changes, we rebuild the whole
    /// thing anyway.
    /// </summary>
    public class Cube
    {
        private string _name;
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Filled by the caller; starts empty.
        /// </summary>
        public List<ESDimension> DimensionList {get; set;}

        public Cube(string name)
        {
            _name = name;
            this.DimensionList = new List<ESDimension>();
        }
    }

    /// <summary>
    /// Holds cubes both as an ESList and as a list of Cube objects; both start empty and are not
    /// kept in sync here.
    /// </summary>
    public class Cubes
    {
        public ESList ESList { get; set; }
        public List<Cube> CubeList { get; set; }
        
        public Cubes()
        {
            this.ESList = new ESList();
            this.CubeList = new List<Cube>();
        }
    }
}
