namespace GalriVo.Utility.Tools
{
	public class Singleton<T> where T : class, new()
	{
		private static T m_Instance;

		public static T Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new T();
				}
				return m_Instance;
			}
		}

		// Drops this instance: the next Instance is a fresh one.
		public virtual void Release()
		{
			if (ReferenceEquals(m_Instance, this))
			{
				m_Instance = null;
			}
		}
	}
}
