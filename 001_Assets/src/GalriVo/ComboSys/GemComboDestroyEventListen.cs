/*
 * The callback that GemComboManager gives each registered listener for every combo event of a
 * move.
 */
namespace GalriVo.ComboSys
{
	public interface GemComboDestroyEventListen
	{
		/// <summary>
		/// Runs once for BEGIN, once for each INPROCESS combo and once for END; unregistering here
		/// is fine, because Notify loops over a copy of the listeners.
		/// </summary>
		void processEvent(EventData eventData);
	}
}
