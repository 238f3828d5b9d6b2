// Stand-in for the web player script (dist-player/, MeldeTro.Web): no rendering, it only shows the packaged scene's name,
// from the scene the single HTML file embeds or from scene.json beside index.html.
(function () {
  function show(scene) {
    document.getElementById('scene-name').textContent = scene.displayName || scene.name || 'Escena';
  }
  if (window.__MELDETRO_SCENE__) {
    show(window.__MELDETRO_SCENE__);
  } else {
    fetch('scene.json').then(function (response) { return response.json(); }).then(show);
  }
})();
