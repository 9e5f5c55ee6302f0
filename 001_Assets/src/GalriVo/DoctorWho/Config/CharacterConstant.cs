namespace GalriVo.DoctorWho.Config
{
	public static class CharacterConstant
	{
		public static class Unit
		{
			// UnitContent.unit_type: doctors, and companions ("props" of the doctor).
			public enum Unit_Type
			{
				DOCTOR = 1,
				PROP = 2,
				MONSTER = 3
			}
		}
	}
}
