/*
 * Holds a list's name, counter, order and list number for a bound interface, raising
 * PropertyChanged when the name or counter changes through its properties. It also sorts
 * IDRensItem entries by their field order, with null entries first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Reflection;

namespace QuaviZo.sources
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public class RensListe : INotifyPropertyChanged
    {
        // constructeur
        public RensListe()
		{
			/// Preparation des objets pour IHM
            _Nom = "";
            _compteur = 0;

            /// autre initalisations
            this._ordre = 0;
            this._numeroListe = 0;
		}

        /// <summary>
        /// These public fields are what XmlSerializer writes, because the matching properties are
        /// marked XmlIgnore; assigning a field directly raises no change notification.
        /// </summary>
        public int _compteur;
        public int _ordre;
        public int _numeroListe;
        public string _Nom;


        #region get // set ....

        /// <summary>
        /// XmlIgnore keeps the property out of the XML so the value is stored once, through
        /// _compteur.
        /// </summary>
        [XmlIgnore]
        public int compteur
        {
            get
            {
                return _compteur;
            }
            set
            {
                // The field is set before notifying so handlers that read compteur see the new
                // value.
                _compteur = value;
                OnPropertyChanged("compteur");
            }
        }


        [XmlIgnore]
        public string Nom
        {
            get
            {
                return _Nom;
            }
            set
            {
                _Nom = value;
                OnPropertyChanged("Nom");
            }
        }


        #endregion


        #region implementation recepteur event INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }

    #region Pour trier dans l'IHM
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public class ChampsComparer : IComparer<IDRensItem>
    {

        /// <summary>
        /// Orders by champs.ordreChamp ascending: ordreChamp 2 against 5 returns -1, so x sorts
        /// first; equal orders return 0.
        /// </summary>
        public int Compare(IDRensItem x, IDRensItem y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    // Les deux objets sont des valeurs nulles, donc ils sont égaux.
                    return 0;
                }
                else
                {
                    // L’objet x est une valeur nulle, mais l’objet y ne l’est pas.
                    // Une valeur nulle est considérée comme inférieure à toute
                    // autre valeur, de sorte que x est inférieur à y.
                    return -1;
                }
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }

                // Both items must have a non-null champs, otherwise this throws
                // NullReferenceException.
                int ordreChamps = x.champs.ordreChamp;
                int ordreChampsbis = y.champs.ordreChamp;

                if (ordreChampsbis > ordreChamps)
                {
                    return -1;
                }
                else if (ordreChampsbis < ordreChamps)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }

            }

        }
    }
    #endregion
}
