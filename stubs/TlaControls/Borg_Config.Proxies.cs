// Stands in for the maker's other managed assemblies: the string resources of the configuration assembly.

/// <summary>Localisable labels, one static string each.</summary>
public static class Borg_Config
{
    public static class MessagesRo
    {
        public static class Labels
        {
            /// <summary>The button that acknowledges (closes) a status message.</summary>
            public static string SetupStatusAckBtn_LBL
            {
                get { return "OK"; }
            }
        }
    }
}
