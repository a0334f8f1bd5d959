/* The table text script of the pages the HTML export writes (HtmlExportTool, as TableText.js): a
   table cell whose text does not fit the cell shows the whole text as its tooltip. */
window.addEventListener('load', function () {
	var texts = document.querySelectorAll('.cell-text');
	for (var i = 0; i < texts.length; i++) {
		var text = texts[i];
		if (text.scrollWidth > text.clientWidth || text.scrollHeight > text.clientHeight) {
			text.title = text.textContent;
		}
	}
});
