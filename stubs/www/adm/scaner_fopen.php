<?php
// Stand-in for the web server that takes the scanned ID card images (/adm/scaner_fopen.php), which can't be had here.
// Start: UPLOAD_PASSWORD=<password> UPLOAD_DIR=<folder> php -S 127.0.0.1:<port> -t stubs/www
// A POST whose form field "password" differs from UPLOAD_PASSWORD is refused (403); else file_face and file_back
// are stored in UPLOAD_DIR under the names sent in file_face_name and file_back_name.
header('Content-Type: application/json');
if (($_POST['password'] ?? null) !== getenv('UPLOAD_PASSWORD')) {
	http_response_code(403);
	echo json_encode(['result' => 'false', 'error' => 'wrong password']);
	exit;
}
$stored = [];
foreach (['file_face', 'file_back'] as $part) {
	$name = basename($_POST[$part . '_name'] ?? '');
	if ($name === '' || !isset($_FILES[$part]) || !move_uploaded_file($_FILES[$part]['tmp_name'], getenv('UPLOAD_DIR') . '/' . $name)) {
		http_response_code(400);
		echo json_encode(['result' => 'false', 'error' => 'no ' . $part]);
		exit;
	}
	$stored[$part . '_name'] = $name;
}
echo json_encode(['result' => 'true'] + $stored);
