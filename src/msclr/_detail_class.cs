namespace msclr
{
	struct _detail_class 
	{
		public struct dummy_struct { // struct used to force static data into class library assembly's module constructor
			static public readonly string dummy_string = "";
		}

		/// <summary>
		/// Only nullness distinguishes these two fields: _safe_true non-null, _safe_false null.
		/// </summary>
		static public string _safe_true = _detail_class.dummy_struct.dummy_string;
		static public string _safe_false = null;
	}

}
