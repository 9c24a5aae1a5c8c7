// Stands in for the browser-side code of the Smart.Blazor and Tewr.Blazor.FileReader packages:
// focusing a component's element and reading the files chosen in an <input type="file">.
window.StubsPackages = {
    focus: (element, selectAll) => {
        element.focus();
        if (selectAll && element.select) {
            element.select();
        }
    },
    fileCount: element => element.files.length,
    readFile: async (element, index) => new Uint8Array(await element.files[index].arrayBuffer())
};
