/* The compatibility script of the pages the HTML export writes (HtmlExportTool, as compatibility.js):
   in a browser without CSS writing-mode, the table's vertical header texts are turned as the
   stylesheet turns them where writing-mode works. */
(function () {
	if ('writingMode' in document.documentElement.style) {
		return;
	}
	window.addEventListener('load', function () {
		var texts = document.querySelectorAll('.textOrientationDirection-vertical .cell-text');
		for (var i = 0; i < texts.length; i++) {
			texts[i].style.transform = 'rotate(-90deg)';
		}
	});
})();
