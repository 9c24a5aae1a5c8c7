// Page functions that the app's C# calls through JS interop.

// While a page has unsaved changes, leaving or reloading the page asks first.
let isDirty = false;
window.addEventListener("beforeunload", event => {
    if (isDirty) {
        event.preventDefault();
        event.returnValue = "";
    }
});

function setIsDirty(dirty) {
    isDirty = dirty;
}

function getDocumentCookie(name) {
    const prefix = name + "=";
    const cookie = document.cookie.split("; ").find(c => c.startsWith(prefix));
    return cookie ? decodeURIComponent(cookie.substring(prefix.length)) : "";
}

function setDocumentCookie(name, value) {
    document.cookie = value
        ? `${name}=${encodeURIComponent(value)}; path=/; SameSite=Lax`
        : `${name}=; path=/; max-age=0`;
}

// Copies the value of the text box; the button keeps the focus.
async function copyToClipboard(textBoxId, buttonId) {
    const text = document.getElementById(textBoxId).value;
    await navigator.clipboard.writeText(text);
    document.getElementById(buttonId)?.focus();
    return true;
}

// Routes a paste in the focused InputTextBox to its .NET handler, which may take it over.
const PasteHandler = {
    instance: null,
    setFocusedControlInstance(instance, inputId) {
        this.instance = instance;
        this.inputId = inputId;
    },
    clearFocusedControlInstance() {
        this.instance = null;
    },
    routePasteEventToHandler(event, methodName) {
        if (this.instance && event.target.id === this.inputId) {
            const text = event.clipboardData.getData("text");
            if (this.instance.invokeMethod(methodName, text)) {
                event.preventDefault();
            }
        }
    }
};
window.PasteHandler = PasteHandler;
