/*
 * A routing effect that resolves to the platform effect registered as
 * "DRATETIX.Portable.CustomControls.UnderlineEffect".
 */
using Xamarin.Forms;


namespace DRATETIX.Portable.CustomControls {
	public class UnderlineEffect : RoutingEffect {
		public const string EffectNamespace = "DRATETIX.Portable.CustomControls";

		public UnderlineEffect() : base(string.Format("{0}.{1}", EffectNamespace, nameof(UnderlineEffect))) {
		}
	}
}
