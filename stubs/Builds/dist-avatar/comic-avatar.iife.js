// Stand-in for the avatar build of MeldeTro.Web (dist-avatar/comic-avatar.iife.js), which is not in this repository.
// project.avatar-export.start copies it beside avatar-config.json, avatar.vrm and animations/; it only reads the config.
(function () {
  fetch('avatar-config.json').then(function (response) { return response.json(); }).then(function (config) {
    window.comicAvatarConfig = config;
  });
})();
