// The screenshot handshake of CefOffScreenBrowser. handshake(row, rows, color) paints a token
// strip two CSS pixels wide at the top left, starting at the given row, so that the painted frame
// shows that the page has rendered after the request; cleanup() removes it.
(function () {
  if (window.sfHandshaker) {
    return;
  }
  var strips = [];
  window.sfHandshaker = {
    handshake: function (row, rows, color) {
      var strip = document.createElement('div');
      strip.style.position = 'fixed';
      strip.style.left = '0px';
      strip.style.top = row + 'px';
      strip.style.width = '2px';
      strip.style.height = rows + 'px';
      strip.style.background = color;
      strip.style.zIndex = '2147483647';
      strip.style.pointerEvents = 'none';
      document.body.appendChild(strip);
      strips.push(strip);
    },
    cleanup: function () {
      while (strips.length > 0) {
        var strip = strips.pop();
        if (strip.parentNode) {
          strip.parentNode.removeChild(strip);
        }
      }
    }
  };
})();
