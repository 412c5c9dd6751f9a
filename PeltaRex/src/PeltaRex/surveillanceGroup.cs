/*
 * A named record with three integer fields and no behavior.
 */
namespace PeltaRex
{
    public class surveillanceGroup
    {
        public string name;
        public int debut;
        public int fin;
        public int delai;
    }
   
}
