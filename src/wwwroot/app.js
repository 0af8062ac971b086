// Browser helpers that the components call through JS interop.

window.bt = {
    // Moves focus to the first control of a dialog that has just opened, or to the dialog itself.
    focusFirst: function (element) {
        if (!element) return;
        const target = element.querySelector('input:not([type=hidden]), select, textarea, button:not(.bt-close), [href]');
        (target || element).focus();
    }
};

// Saves a text (a JSON backup) as a file download.
window.downloadJson = function (data, fileName) {
    const blob = new Blob([data], { type: 'application/json' });
    const url = URL.createObjectURL(blob);
    const link = document.createElement('a');
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    URL.revokeObjectURL(url);
};

function readCookie(name) {
    const prefix = encodeURIComponent(name) + '=';
    const entry = document.cookie.split('; ').find(c => c.startsWith(prefix));
    return entry ? decodeURIComponent(entry.substring(prefix.length)) : null;
}

function writeCookie(name, value, days) {
    const expires = new Date(Date.now() + days * 864e5).toUTCString();
    document.cookie = encodeURIComponent(name) + '=' + encodeURIComponent(value) + '; expires=' + expires + '; path=/; SameSite=Lax';
}

// Sort choices of the score and thrower lists, kept in cookies.
window.scoresList = { getSortPreference: readCookie, setSortPreference: writeCookie };
window.throwersList = { getSortPreference: readCookie, setSortPreference: writeCookie };

// Exports one element of the page as a PDF file through html2pdf.js.
window.generatePDF = function (elementId, fileName) {
    const element = document.getElementById(elementId);
    if (!element) return Promise.resolve();
    return html2pdf().set({
        margin: 10,
        filename: fileName,
        image: { type: 'jpeg', quality: 0.95 },
        html2canvas: { scale: 2 },
        jsPDF: { unit: 'mm', format: 'a4', orientation: 'portrait' },
        pagebreak: { mode: ['css', 'legacy'] }
    }).from(element).save();
};

// Pinch (two fingers) and wheel (with Ctrl) zoom of a container's inner [data-pinch-zoom-content] div.
window.pinchZoomContainer = {
    init: function (element, options) {
        const content = element && element.querySelector('[data-pinch-zoom-content]');
        if (!content) return;
        const state = { scale: options.initialScale, start: 0, startScale: 1 };
        const apply = () => content.style.transform = 'scale(' + state.scale + ')';
        const clamp = s => Math.min(options.maxScale, Math.max(options.minScale, s));
        const distance = t => Math.hypot(t[0].clientX - t[1].clientX, t[0].clientY - t[1].clientY);
        const handlers = {
            touchstart: e => {
                if (e.touches.length === 2) {
                    state.start = distance(e.touches);
                    state.startScale = state.scale;
                }
            },
            touchmove: e => {
                if (e.touches.length === 2 && state.start > 0) {
                    e.preventDefault();
                    state.scale = clamp(state.startScale * distance(e.touches) / state.start);
                    apply();
                }
            },
            touchend: () => state.start = 0,
            wheel: e => {
                if (!options.enableWheel || !e.ctrlKey) return;
                e.preventDefault();
                state.scale = clamp(state.scale * (e.deltaY < 0 ? 1.1 : 1 / 1.1));
                apply();
            }
        };
        for (const [name, handler] of Object.entries(handlers)) {
            element.addEventListener(name, handler, { passive: false });
        }
        element._pinchZoom = handlers;
        apply();
    },
    dispose: function (element) {
        if (!element || !element._pinchZoom) return;
        for (const [name, handler] of Object.entries(element._pinchZoom)) {
            element.removeEventListener(name, handler);
        }
        delete element._pinchZoom;
    }
};

// The unhandled-error bar's close button.
document.addEventListener('click', e => {
    if (e.target.closest('#blazor-error-ui .dismiss')) {
        document.getElementById('blazor-error-ui').style.display = 'none';
    }
});
