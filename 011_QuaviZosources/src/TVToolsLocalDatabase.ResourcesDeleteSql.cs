using System;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
    /// @brief Gestion de la base de données
    /// @details Méthodes de gestion de la ressource principale : Ressource
    /// @file DatabaseMethods_ressources.cs
    /// @version 1.0
    public partial class TVToolsLocalDatabase
    {
        /// @brief Supprimer un ressource en SQL
        /// @param myConnection  Connexion SQL 
        /// @param id   compteur
        public void ressourcesDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string Obligation1;


                // Only the row whose compteur equals id is removed. The value is an int, so its
                // text holds digits and an optional minus sign only.
                Obligation1 = "DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.compteur)=" + id.ToString() + "));";

                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                // Failures are never rethrown: the caller sees only the error field and the debug
                // log.
                AjouteDebugSQL("ressourcesDeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /// @brief Supprimer toutes les ressources  en SQL
        /// @param myConnection  Connexion SQL 
        /// @param id   id de l'objet
        public void ressourcesDeleteAllSQL(SqlConnection myConnection, int id, int type)
        {
            try
            {
                string Obligation1;


                // Removes every resource owned by the pair (ownerId, ownerType). A matching id
                // with another type is left alone.
                Obligation1 = "DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.ownerId)=" + id.ToString() + ") AND ((ressourcesTVT.ownerType)=" + type.ToString() + "));";

                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("ressourcesDeleteAllSQL error:" + e.Message);
            }
        }

    }
}
