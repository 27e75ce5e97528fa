/*
 * Asynchronous advert display; the OnPresented callback defaults to null, so callers may omit it.
 */
using System;
using System.Threading.Tasks;

namespace bridavel {
    public interface AdMobInterView {
        Task Show(Action OnPresented = null);
    }
}
