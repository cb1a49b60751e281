namespace GallaTor.Data.Repositories {
    /// <summary>
    ///   Une classe de ressource fortement typée permettant de consulter les chaînes localisées, etc.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CB_Data_Repositories {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CB_Data_Repositories() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GallaTor.Data.Repositories.CB_Data_Repositories", typeof(CB_Data_Repositories).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouvelle instance du repository '{0}' impossible - Arret du programme.
        /// </summary>
        internal static string RootReadOnlyRepository_NewWorker_Failed {
            get {
                return ResourceManager.GetString("RootReadOnlyRepository_NewWorker_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le build du mapping n&apos;a pas été déclenché (table:Schema.NomTable)..
        /// </summary>
        internal static string TableMapping_BuildNotCompleted_Exception {
            get {
                return ResourceManager.GetString("TableMapping_BuildNotCompleted_Exception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les champs suivants ne sont pas mappés correctement à l&apos;entité « {0} » : « {1} ».
        /// </summary>
        internal static string TableMapping_FieldsMissing {
            get {
                return ResourceManager.GetString("TableMapping_FieldsMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La clé primaire est incorrecte dans le patron de requête INSERT (table:Schema.NomTable).
        /// </summary>
        internal static string TableMapping_Insert_PrimaryKeyOutput_NotSupported {
            get {
                return ResourceManager.GetString("TableMapping_Insert_PrimaryKeyOutput_NotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La clé primaire Examen.ID est incorrecte dans le patron de requête InsertWithPK (table:Schema.NomTable, Rule:InsertOrUpdate?) - Utiliser une autre méthode d&apos;insertion
        /// </summary>
        internal static string TableMapping_InsertWithPk_PrimaryKeyOutput_NotSupported {
            get {
                return ResourceManager.GetString("TableMapping_InsertWithPk_PrimaryKeyOutput_NotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les clés primaires suivantes ne sont pas mappées correctement à l&apos;entité « {0} » : « {1} ».
        /// </summary>
        internal static string TableMapping_PkFieldsMissing {
            get {
                return ResourceManager.GetString("TableMapping_PkFieldsMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les champs non faisants parti des PKS peut être mis à jour (table:Schema.NomTable).
        /// </summary>
        internal static string TableMapping_Update_OnlyPrimaryKey_NotSupported {
            get {
                return ResourceManager.GetString("TableMapping_Update_OnlyPrimaryKey_NotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mapping introuvable pour « {0} » et « {1} ».
        /// </summary>
        internal static string TableMappingCache_MissingMapping {
            get {
                return ResourceManager.GetString("TableMappingCache_MissingMapping", resourceCulture);
            }
        }
    }
}
